/// <summary>
/// Game phases listed from None to Ended; None is zero, so it is the default.
/// </summary>
public enum GameState
{
	None,
	Prewarming,
	Playing,
	Paused,
	Ended
}
