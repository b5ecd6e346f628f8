using UnityEngine;

/// <summary>
/// Implicit values 0 to 4, so reordering changes the meaning of serialized fields.
/// </summary>
public enum ShootingMode
{
	PingPong,
	Aim,
	BrutalSniper,
	OneDirectionTheBand,
	ThreeWayIsTheBestWay
}
