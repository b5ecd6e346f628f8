using UnityEngine;

/// <summary>
/// All three properties are settable, so the launcher can assign owner, position and speed.
/// </summary>
public interface IBomb
{
	float LaunchSpeed { get;set; }

	Vector2 LaunchPosition { get;set; }

	GameObject Owner { get;set; }
	
	// Define a way for this to make damage.
	Damage MakeDamage();
}
