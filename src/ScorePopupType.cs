/// <summary>
/// Popup kinds: plain Score, which is the default, or Multiplier.
/// </summary>
public enum ScorePopupType
{
	Score,
	Multiplier
}
