using UnityEngine;

public delegate void DamageReceivedDelegate(Damage damage);

/// <summary>
/// One hit: its kind, who caused it (only an owner tagged "Player" scores), where it landed and
/// where the bomb was launched from (the distance scales the score), how much it takes off, and
/// how the drop went.
/// </summary>
public class Damage
{
	public DamageType type;
	public GameObject owner;
	public Vector3 position;
	public Vector3 startPosition;
	public int strength;
	public float dropTime;
	public float dropSpeed;
	/// <summary>
	/// Scales the score when above zero.
	/// </summary>
	public float scoreMultiplier;
	public bool isPowerup;

	/// <summary>
	/// A copy that can be retyped without changing this one.
	/// </summary>
	public Damage Clone()
	{
		return (Damage)MemberwiseClone();
	}
}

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
