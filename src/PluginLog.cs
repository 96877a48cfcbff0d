/*
 * Holds fixed plugin constants: a release number, several name properties that all return one
 * string, and a release date.
 */
using System;

namespace MelveVo.Plugin.Misc.SpeedFilters;
public static class PluginLog
{
    public const int ReleaseVersion = 307;

    public static string SystemName => "sfmLog";
    public static string SystemName2 => "sfmLog";
    public static string SystemName3 => "sfmLog";
    public static string SystemName2All => "sfmLog";
    /// <summary>
    /// Builds a new array on every read, so changing one result never affects later reads.
    /// </summary>
    public static string[] SystemName2Packs => new[] { "sfmLog" };

    public static string Folder => "sfmLog";

    public static DateTime NopCommerceReleaseDate => new DateTime(2026, 10, 27);
}
