using UnityEngine;

/// <summary>
/// Explode adds an AreaEffect object that spreads damage through explosionRadius at
/// propagationSpeed, plus a stronger camera shake. Terrain hits leave a decal and play a sound
/// without lowering the score multiplier.
/// </summary>
public class MegaBomb : Bomb {
	
	public float explosionRadius;
	public float propagationSpeed;
	
	private MainCamera mainCamera;
	
	public override void Awake() {
		base.Awake();
		mainCamera = Camera.main.GetComponent<MainCamera>();
	}
	
	public override void Explode () {
		ObjectPool.GetObject(explosion, transform.position, transform.rotation);
		
		// A new object is created for each explosion, and AreaEffect carries this bomb's damage.
		GameObject go = new GameObject("AreaExplosion");
		go.transform.position = transform.position;
		AreaEffect ae = go.AddComponent<AreaEffect>();
		ae.Explode(explosionRadius, MakeDamage(), propagationSpeed, defaultTargetHitSound);
		
		mainCamera.Shake(0.4f, 0.75f);
	}
	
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
