namespace MelveVo.Plugin.Misc.SpeedFilters.Domain
{
	/// <summary>
	/// Full-text search mode
	/// </summary>
	public enum FulltextSearchMode
	{
		ExactMatch = 0,
		Or = 5,
		And = 10
	}
}
