/*
 * A mine that explodes when it touches something or takes damage. Awake routes the default state's
 * trigger and damage callbacks to OnTrigger and DoApplyDamage. Both paths end in Explode, which
 * releases the carrying balloon, removes joints, spawns a pooled explosion and destroys the mine.
 * OnTrigger then picks its effect by what was touched: the zeppelin dies, tagged targets, enemies
 * and trees take mine damage, terrain gets a decal and lowers the score multiplier, and platforms
 * only play a sound.
 */
using UnityEngine;

public class Mine : Thing
{
    public int basePointValue;
	
	public GameObject mineExplosion;
    public GameObject terrainDecal;
    public GameObject scoreTextPrefab;

    public AudioClip terrainHitSound;
	
	public int strength;
    
	private Zeppelin zeppelin;
    private Balloon balloon;
    
    public override void Awake()
    {
        base.Awake();
        states[StateDefault].onTriggerEnter2D = OnTrigger;
        states[StateDefault].applyDamage = DoApplyDamage;
        // Searches the parent's children for the balloon, so the mine needs a parent transform; a
        // null result only skips the disconnect in Explode.
        balloon = transform.parent.GetComponentInChildren<Balloon>();
    }
	
	public override void Start ()
    {
		zeppelin = GameController.instance.zeppelin;
        base.Start();
	}

    public void DoApplyDamage(Damage damage)
    {
        // Scores the hit, shows the value in a pooled popup, then explodes; a bomb hit arrives
        // here through OnTrigger.
        int value = GameController.instance.CalculateScore(damage, basePointValue, 1);
        ScorePopup popup = ObjectPool.GetObject(scoreTextPrefab, transform.position).GetComponent<ScorePopup>();
        popup.ShowPopup(value, ScorePopupType.Score, damage);

        Explode();
    }
    
    private void Explode()
    {
        if (balloon != null)
            balloon.CargoDisconnected();
        
        Joint2D[] joints = GetComponents<Joint2D>();
        for (int i = 0; i < joints.Length; i++)
            Destroy(joints[i]);
        GameObject explosion = ObjectPool.GetObject(mineExplosion, transform.position, transform.rotation);
        // The pooled explosion goes back to the pool after 2 seconds.
        ObjectPool.FreeObject(explosion, 2f);
        Destroy(gameObject);
    }
	
	public void OnTrigger(Collider2D other)
    {
	    if (other.gameObject.CompareTag("bomb"))
	    {
		    var bomb = other.GetComponent<Bomb>();
		    // DoApplyDamage explodes the mine.
		    DoApplyDamage(bomb.MakeDamage());
	        AudioSource explosion = AudioController.instance.Play(explosionSound, transform.position, false, 1f);
	        if (explosion != null) {
	           explosion.minDistance = 10.0f;
	           explosion.volume = 0.2f;
	        }
		    ObjectPool.FreeObject(other.gameObject);
	        return;
		}

		// Anything else explodes it here, before the checks below.
		Explode();
		
		// Destroy only takes effect at the end of the frame, so the checks below still run after
		// Explode and can still use this mine's transform.
		if (other.gameObject == zeppelin.gameObject)
		{
		    zeppelin.Die(DeathReason.Mine);
		}
		else if (other.gameObject.CompareTag("target") || other.gameObject.CompareTag("enemy") || other.gameObject.CompareTag("tree"))
		{
		    IDamageable damageableObject = (IDamageable)other.gameObject.GetComponent(typeof(IDamageable));
		    // A hit object without an IDamageable component takes no damage but still gets the
		    // sound below.
		    if (damageableObject != null)
		    {
		        Damage damage = new Damage();
		        damage.type = DamageType.Mine;
		        damage.owner = zeppelin.gameObject;
		        damage.position = transform.position;
		        damage.startPosition = transform.position;
		        damage.strength = strength;
		        damageableObject.ApplyDamage(damage);
		    }
		    // Uses the hit object's own explosion sound if it has one, and the mine's
		    // explosionSound otherwise.
		    AudioClip explosion = (damageableObject != null && damageableObject.ExplosionSound != null) ? damageableObject.ExplosionSound : explosionSound;
            AudioSource explodeSound = AudioController.instance.Play(explosion, transform.position, false, 1f);
            if (explodeSound != null) {
               explodeSound.minDistance = 20.0f;
               explodeSound.volume = 0.5f;
            }
		}
		else if (other.gameObject.CompareTag("terrain"))
        {
            TerrainDecal decal = ObjectPool.GetObject(terrainDecal, transform.position, Quaternion.identity).GetComponent<TerrainDecal>();
            decal.CreateDecal(other.gameObject);
 
            // The multiplier is only lowered while it is above 1, so a terrain hit never takes it
            // below 1; the popup reports the multiplier change with a zero score.
            if (GameController.instance.multiplier > 1)
            {
                GameController.instance.multiplier -= 1;
                ScorePopup popup = ObjectPool.GetObject(scoreTextPrefab, transform.position).GetComponent<ScorePopup>();
                popup.ShowPopup(0, ScorePopupType.Multiplier, null);
            }
            AudioSource explosion = AudioController.instance.Play(terrainHitSound, transform.position, false, 1f);
            if (explosion != null) {
               explosion.minDistance = 10.0f;
               explosion.volume = 0.8f;
            }
        }
        else if (other.gameObject.CompareTag("platform"))
        {
	        AudioSource explosion = AudioController.instance.Play(terrainHitSound, transform.position, false, 1f);
	        if (explosion != null) {
	           explosion.minDistance = 10.0f;
	           explosion.volume = 0.8f;
	        }
        }
	}
}
