/// <summary>
/// Formation choices for a flock; None comes first, so it is the default.
/// </summary>
public enum FlockFormation
{
	None,
	Wedge,
	SingleLine
}
