using UnityEngine;

/// <summary>
/// A bomb whose terrain hits leave a decal and play a sound but, unlike the base bomb, never lower
/// the score multiplier.
/// </summary>
public class Shrapnel : Bomb {
	
	protected override void TerrainHit(GameObject terrainObj) 
	{
		var decal = ObjectPool.GetObject(terrainDecal, transform.position, Quaternion.identity).GetComponent<TerrainDecal>();
		decal.CreateDecal(terrainObj);
		
		var source = AudioController.instance.Play(terrainHitSound, transform.position, false, 1f);
		if (source != null) {
			source.minDistance = 10f;
			source.volume = 0.8f;
		}
	}
}
