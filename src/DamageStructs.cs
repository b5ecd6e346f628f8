using UnityEngine;

public delegate void DamageReceivedDelegate(Damage damage);

// The different types of damage that can be sent. This is useful because different damage takers may take or ignore (negate) damage
// of different types in different circumstances.
public enum DamageType
{
	/// <summary>
	/// None is zero, so an unset DamageType field reads as None.
	/// </summary>
	None,
	Bomb,
	Explosion,
	Woodcutter,
	Animal,
	BombBounce,
	Mine
}
