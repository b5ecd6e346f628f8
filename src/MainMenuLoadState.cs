/// <summary>
/// Menu start modes; Default comes first, so it is the zero value.
/// </summary>
public enum MainMenuLoadState
{
	Default,
	ShowLevels,
	ShowBriefing
}
