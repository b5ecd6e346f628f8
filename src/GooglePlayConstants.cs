/// <summary>
/// Public compile-time string constants: nineteen leaderboard identifiers keyed by level number and
/// five achievement identifiers. Callers refer to these by field name, so the order of declaration
/// has no effect, and the fields are not sorted by level. Because they are const, each value is
/// copied into any code that uses it when that code compiles, so a change here takes effect only
/// after the callers, including those in other assemblies, are rebuilt. Renaming a field breaks
/// every reference to it, while changing a value leaves the references intact.
/// </summary>
public static class GooglePlayConstants
{
	public const string leaderboard_level_16 = "LEADERBOARD_LEVEL_16_ID";
	public const string leaderboard_level_17 = "LEADERBOARD_LEVEL_17_ID";
	public const string leaderboard_level_18 = "LEADERBOARD_LEVEL_18_ID";
	public const string leaderboard_level_1 = "LEADERBOARD_LEVEL_1_ID";
	public const string leaderboard_level_2 = "LEADERBOARD_LEVEL_2_ID";
	public const string leaderboard_level_3 = "LEADERBOARD_LEVEL_3_ID";
	public const string leaderboard_level_4 = "LEADERBOARD_LEVEL_4_ID";
	public const string leaderboard_level_5 = "LEADERBOARD_LEVEL_5_ID";
	public const string leaderboard_level_6 = "LEADERBOARD_LEVEL_6_ID";
	public const string achievement_dummy_achievement_1 = "ACHIEVEMENT_1_ID";
	public const string achievement_dummy_achievement_2 = "ACHIEVEMENT_2_ID";
	public const string achievement_dummy_achievement_3 = "ACHIEVEMENT_3_ID";
	public const string achievement_dummy_achievement_4 = "ACHIEVEMENT_4_ID";
	public const string achievement_dummy_achievement_5 = "ACHIEVEMENT_5_ID";
	public const string leaderboard_level_7 = "LEADERBOARD_LEVEL_7_ID";
	public const string leaderboard_level_8 = "LEADERBOARD_LEVEL_8_ID";
	public const string leaderboard_level_9 = "LEADERBOARD_LEVEL_9_ID";
	public const string leaderboard_level_20 = "LEADERBOARD_LEVEL_20_ID";
	public const string leaderboard_level_10 = "LEADERBOARD_LEVEL_10_ID";
	public const string leaderboard_level_11 = "LEADERBOARD_LEVEL_11_ID";
	public const string leaderboard_level_12 = "LEADERBOARD_LEVEL_12_ID";
	public const string leaderboard_level_13 = "LEADERBOARD_LEVEL_13_ID";
	public const string leaderboard_level_14 = "LEADERBOARD_LEVEL_14_ID";
	public const string leaderboard_level_15 = "LEADERBOARD_LEVEL_15_ID";
}
