/*
 * Implements a destructible scoring target. ApplyDamage subtracts hit points and notifies
 * listeners, then either flashes the sprite red or kills the target along with its linked targets.
 * Die raises a TargetDeadEvent and shows score popups. It can also shake the camera and spawn
 * smoke. Both popups and smoke are placed from the Renderer bounds, or the BoxCollider2D bounds
 * when there is no Renderer. With a Renderer the object runs a collapse coroutine before it is
 * destroyed; without one it is destroyed at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Target : MonoBehaviour, IDamageable {

	/// <summary>
	/// Targets killed together with this one when its hit points reach zero; they get Die directly,
	/// so their own hit points are not checked.
	/// </summary>
	public List<Target> linkedTargets;
	public int basePointValue = 100;
	public int hitPoints = 1;
	[HideInInspector]
	public bool isDead;
	public int HitPoints{ get { return hitPoints; }}
	public bool IsDead{ get { return isDead; }}
	[HideInInspector]
	public DamageReceivedDelegate OnDamageReceived { get; set; }

	public AudioClip explosionSound;
	public AudioClip ExplosionSound{ get { return explosionSound; }}

	public GameObject smokeEffectPrefab;
	private GameObject smokeEffect;
	public GameObject scoreTextPrefab;
	public GameObject smallExplosion;
	public float cameraShakeIntensity;
	public float cameraShakeDuration;
	public float collapseTimerMax = 3f;

	private Coroutine flashing;

	internal int targetId;
	/// <summary>
	/// Counter shared by every Target; each Awake with targetId still 0 takes the next value, so
	/// the first three targets give 1, 2, 3.
	/// </summary>
	static int serialNumber = 1;
	public virtual void Awake() {
		// generate a unique ID for this target
		if (targetId == 0)
			targetId = serialNumber++;
	}

	// Use this for initialization
	public virtual void Start() { }

	public virtual void ApplyDamage(Damage damage){
		// After death further hits are ignored, so listeners are not notified again.
		if (isDead==true) return;
		hitPoints -= damage.strength;

		// notify others that we've been hit
		if (OnDamageReceived!=null)
			OnDamageReceived(damage);

		if (hitPoints>0){
			// Only one flash runs at a time; FlashSprite clears flashing when it finishes, so the
			// next hit can flash again.
			if (flashing==null) flashing = StartCoroutine(FlashSprite(Color.red));
		} else {
			Damage linkedDamage = damage.Clone();
			// Linked targets score from a clone typed Explosion, while this target's own Die keeps
			// the original damage.
			linkedDamage.type = DamageType.Explosion;
			for(int i = 0; i < linkedTargets.Count; i++){
				// Die does not check isDead itself, so this test keeps a target shared by several
				// lists from dying twice.
				if (!linkedTargets[i].IsDead)
					linkedTargets[i].Die(linkedDamage);
			}
			Die(damage);
		}
	}

	public virtual void Die(Damage damage){
		isDead = true;

		// notify the world we've died
		Events.instance.Raise(new TargetDeadEvent() {target = this, damage = damage });

		int scoreAwarded;
		Renderer spriteRenderer = GetComponent<Renderer>();
		Bounds bounds;
		if (spriteRenderer!=null) bounds = spriteRenderer.bounds;
		else bounds = GetComponent<BoxCollider2D>().bounds;
		// Popups sit at the top centre of the bounds; effects use the bottom centre.
		Vector3 scorePos = new Vector3(bounds.center.x, bounds.center.y+bounds.extents.y, 0.5f);
		ScorePopup scorePopup = null;
		// A popup is only fetched for a nonzero point value, and both scoring branches break on
		// zero before touching it.
		if (basePointValue!=0) scorePopup = ObjectPool.GetObject(scoreTextPrefab, scorePos).GetComponent<ScorePopup>();

		switch(damage.type){
		default:
			if (basePointValue==0) break;
			scoreAwarded = GameController.instance.CalculateScore(damage, basePointValue);
			scorePopup.ShowPopup(scoreAwarded, ScorePopupType.Score, damage);
			break;
		case DamageType.Bomb:
		case DamageType.BombBounce:
			if (basePointValue==0) break;
			// The multiplier is read before CalculateScore runs; the extra Multiplier popup
			// appears 1.2 units below the score only for a negative point value with a multiplier
			// above 1.
			bool hasMultiplier = GameController.instance.multiplier>1;
			scoreAwarded = GameController.instance.CalculateScore(damage, basePointValue, 1);
			scorePopup.ShowPopup(scoreAwarded, ScorePopupType.Score, damage);
			if (basePointValue<0 && hasMultiplier){
				scorePos.y -= 1.2f;
				ScorePopup mulPopup= ObjectPool.GetObject(scoreTextPrefab, scorePos).GetComponent<ScorePopup>();
				mulPopup.ShowPopup(0, ScorePopupType.Multiplier);
			}
			break;
		}

		// apply camera shake
		if (cameraShakeIntensity>0){
			MainCamera cam = Camera.main.GetComponent<MainCamera>();
			cam.Shake(cameraShakeIntensity, cameraShakeDuration);
		}
		
		Vector3 effectPos = new Vector3(bounds.center.x, bounds.center.y-bounds.extents.y, 0.5f);
		if (smokeEffectPrefab!=null){
			smokeEffect = ObjectPool.GetObject(smokeEffectPrefab, effectPos);
			smokeEffect.GetComponent<Renderer>().sortingLayerName = "BuildingEffects";
		}

		// Having a Renderer decides between the collapse animation and immediate destruction.
		if (spriteRenderer!=null){
			StartCoroutine(buildingCollapse(damage));
		} else {
			Destroy(this.gameObject);
		}
	}

	IEnumerator buildingCollapse(Damage damage){
		float collapseTimer = 0f;
		float shakeRange = 0.01f;
		float shakeRangeIncrease = 0.05f;
		float originalX = transform.position.x;
		float fallVelocity = 0.001f;
		float fallAcceleration = 0.025f;
		Bounds bounds = GetComponent<Renderer>().bounds;
		float tilt = (bounds.center.x-damage.position.x)/bounds.extents.x/3f;
		tilt = Mathf.Clamp(tilt, -0.225f, 0.225f);
		Transform trans = transform;

		Rigidbody2D rb = GetComponent<Rigidbody2D>();

		float nextSmallExplosion = 0f;

		BuildingDestroyer destroyer = GetComponent<BuildingDestroyer>();
		// An enabled BuildingDestroyer hides the renderer and takes over the visuals, but the
		// collapse loop below still runs.
		if (destroyer!=null && destroyer.enabled){
			GetComponent<Renderer>().enabled = false;
			destroyer.Explode(damage);
		}
		// The collider is switched off so the collapsing object takes no more hits.
		GetComponent<Collider2D>().enabled = false;
		GetComponent<Renderer>().sortingLayerName = "Buildings";
		for (int i=0; i<gameObject.transform.childCount; i++){
			Renderer r = gameObject.transform.GetChild(i).GetComponent<Renderer>();
			if (r!=null) r.sortingLayerName = "Buildings";
		}

		List<GameObject> smallExplosions = new List<GameObject>();
		// Each frame x jitters within ±shakeRange around originalX and y drops by fallVelocity.
		// After about one second fallVelocity is near 0.026 and shakeRange near 0.06.
		while (collapseTimer<collapseTimerMax){
			Vector3 newPos = trans.position;
			newPos.x = originalX + Random.Range(-shakeRange, shakeRange);
			newPos.y -= fallVelocity;
			// Movement goes through the Rigidbody2D, so the object needs one.
			rb.MovePosition(newPos);
			fallVelocity+=(fallAcceleration*Time.deltaTime);
			shakeRange+=(shakeRangeIncrease*Time.deltaTime);
			collapseTimer+=Time.deltaTime;

			// Small explosions spawn every 0.2 to 0.7 seconds at a random inset point. They are
			// parented to this transform so they fall with it.
			if (nextSmallExplosion<=0){
				float localX = Random.Range(0.1f, bounds.size.x-0.2f);
				float localY = Random.Range(0.1f, bounds.size.y-0.3f);
				GameObject boom = ObjectPool.GetObject(smallExplosion);
				boom.transform.SetParent(trans, false);
				// The offset is measured from the lower-left of the bounds, and subtracting the
				// extents makes it relative to the object's origin.
				boom.transform.localPosition = new Vector3(localX-bounds.extents.x, localY-bounds.extents.y);
				smallExplosions.Add(boom);
				nextSmallExplosion = 0.2f+Random.Range(0, 0.5f);
			}
			nextSmallExplosion-=Time.deltaTime;
			yield return null;
		}
		// Pooled explosions are handed back before Destroy, since as children they would otherwise
		// be destroyed with this object.
		for (int i=0; i<smallExplosions.Count; i++){
			ObjectPool.FreeObject(smallExplosions[i]);
		}
		ObjectPool.FreeObject(smokeEffect);
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Swaps the material colour for 0.1 seconds, then restores the saved colour.
	/// </summary>
	private IEnumerator FlashSprite(Color color){
		SpriteRenderer rend = GetComponent<SpriteRenderer>();
		Color c = rend.material.color;
		rend.material.color = color;
		yield return new WaitForSeconds(0.1f);
		rend.material.color = c;
		flashing = null;
	}

}
