/// <summary>
/// Three discharge choices; Randomly comes first, so it is the default.
/// </summary>
public enum LightningDischargeStyle
{
	Randomly,
	InFrontOfPlayer,
	Predictable
}
