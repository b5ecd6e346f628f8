/*
 * Switches the zeppelin to mega bombs while active and restores the previous bomb on expiry. Start
 * pre-fills a pool of five explosion animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MegaBombPowerup : Powerup
{
	public GameObject explosionAnim;

	private BombType previousBombType;

	public override void Start()
	{
		base.Start ();
		ObjectPool.AddPool(explosionAnim, 5);
	}

	public override IEnumerator ActivatePowerup()
	{
		previousBombType = zeppelin.ActiveBombType;
		zeppelin.SelectBomb(BombType.Mega);
		yield break;
	}

	public override IEnumerator DeactivatePowerup()
	{
		zeppelin.SelectBomb(previousBombType);
		yield break;
	}
}
