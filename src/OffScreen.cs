/// <summary>
/// Position relative to the screen: Onscreen by default, otherwise Left or Right.
/// </summary>
public enum OffScreen
{
	Onscreen,
	Left,
	Right
}
