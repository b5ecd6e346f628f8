using UnityEngine;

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
		
		// Damage goes through a new AreaEffect object that spreads outward at propagationSpeed
		// within explosionRadius.
		GameObject go = new GameObject("AreaExplosion");
		go.transform.position = transform.position;
		AreaEffect ae = go.AddComponent<AreaEffect>();
		Damage d = MakeDamage();
		ae.Explode(explosionRadius, d, propagationSpeed, defaultTargetHitSound);
		
		mainCamera.Shake(0.4f, 0.75f);
	}
	
	/// <summary>
	/// Unlike the base bomb, a ground hit here does not lower the multiplier.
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
