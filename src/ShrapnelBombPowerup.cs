using System.Collections;
using UnityEngine;


/// <summary>
/// Switches to the shrapnel bomb while active and restores the previously selected bomb afterwards.
/// </summary>
public class ShrapnelBombPowerup : Powerup
{
	BombType previousBombType;

	public override IEnumerator ActivatePowerup()
	{
		// First select the Shrapnel bomb.
		previousBombType = zeppelin.ActiveBombType;
		zeppelin.SelectBomb(BombType.Shrapnel);
		yield break;
	}

	public override IEnumerator DeactivatePowerup()
	{
		// Simulate a tap on the bomb button to cancel the bombing mode.
		BombButton bombButton = UICanvas.Instance.bombButton.GetComponent<BombButton>();
		// The button-up comes before the bomb switch, so bombing mode is left while shrapnel is
		// still selected.
		bombButton.HandleButtonUp();

		// Switch back to the original bomb.
		zeppelin.SelectBomb(previousBombType);

		yield break;
	}
}
