/// <summary>
/// GameEvent that carries one GameState value for its listeners.
/// </summary>
public class GameStateChangedEvent : GameEvent
{
	public GameState state;

	public GameStateChangedEvent(GameState s)
	{
		state = s;
	}
}
