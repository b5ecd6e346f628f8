using UnityEngine;

public class Shrapnel : Bomb {
	
	/// <summary>
	/// Shrapnel hitting the ground does not lower the multiplier either.
	/// </summary>
	protected override void TerrainHit(GameObject terrainObj) 
	{
		var decal = ObjectPool.GetObject(terrainDecal, transform.position, Quaternion.identity).GetComponent<TerrainDecal>();
		decal.CreateDecal(terrainObj);
		
		var a = AudioController.instance.Play(terrainHitSound, transform.position, false, 1f);
		if (a != null) {
			a.minDistance = 10f;
			a.volume = 0.8f;
		}
	}
}
