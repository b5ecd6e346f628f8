/// <summary>
/// Event carrying the level objective it concerns.
/// </summary>
public class LevelObjectiveEvent : GameEvent
{
	public LevelObjective objective;
}
