namespace MelveVo.Plugin.Misc.SpeedFilters.Logger
{
    /// <summary>
    /// Licence status of the store
    /// </summary>
    public enum LicenseStatus
    {
        NotRegistered,
        Registered,
        Expired,
        TrialExpired
    }
}
