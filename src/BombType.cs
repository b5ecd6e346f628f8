/*
 * Bomb kinds with fixed numeric values; None is zero, so it is the default.
 */
using UnityEngine;

public enum BombType
{
	None = 0,
	Normal = 1,
	Bouncy = 2,
	Mega = 3,
	Shrapnel = 4,
}
