/*
 * A ground crawler that spins its wheels and fires at the zeppelin in one of five ShootingMode
 * patterns. Awake hooks MovingUpdate and StoppedUpdate into the active and stopped states. Start
 * caches the wheel and cannon children and the zeppelin's transform and body, which the aiming
 * modes read each frame. Every mode fires through Shoot, which keeps lastShotTime as the shared
 * fire-rate clock and returns early when shootingDisabled is set. On lethal damage the children
 * are thrown off with physics before the base class handles the hit.
 */
using System;
using System.Collections;
using UnityEngine;

public enum ShootingMode
{
	Default,
	ThreeWayIsTheBestWay,
	PingPong,
	Aim,
	BrutalSniper
}

public class ArmedTruck : GroundCrawler
{
	protected GameObject[] mChildren;
	protected Transform mBW1;
	protected Transform mBW2;
	protected Transform mFW1;
	protected Transform mGUN;
	/// <summary>
	/// Degrees per frame the cannon turns in PingPong mode; FlakJacket picks the sign.
	/// </summary>
	protected float pingpongRotate = 1f;

	public GameObject shotPrefab;
	public GameObject smokePrefab;

	public AudioClip shotSound;
	public float shotSpeedMultiplier = 400f;
	public float timeBetweenShots = 0.4f;
	/// <summary>
	/// Set by Shoot with random jitter; every mode compares it with timeBetweenShots.
	/// </summary>
	protected float lastShotTime;

	public ShootingMode shootingMode;

	// Common
	public bool shootWhenStopped = true;
	[Range(0.01f, 0.5f)]
	public float sprayAmount = .2f;
	public float aimSpeed = 100;

	// Aim
	protected Transform zeppy_transform;
	protected Rigidbody2D zeppy_rigidbody2D;

	// Three way
	[Header("---ThreeWay---")]
	public int shotCountBetweenPositions;
	[Range(1f, 90f)]
	public float angleDifference;
	/// <summary>
	/// Shots fired at the current ThreeWay position; it is reset when the cannon reaches the next
	/// position.
	/// </summary>
	protected float curShotCount;
	public bool upFirst;
	/// <summary>
	/// -1 aims at startAngle - angleDifference, +1 at startAngle + angleDifference, and 0 at
	/// startAngle; nextNextThreeWayPosition holds the side that follows the middle.
	/// </summary>
	protected int nextThreeWayPosition;
	protected int nextNextThreeWayPosition;

	// ThreeWay, PingPong
	[Range(.0f, 360f)]
	[Header("---ThreeWay / OneDirection---")]
	public float startAngle = .0f;

	protected bool shootingDisabled;


	/// <summary>
	/// Runs in the editor when values change. It sets _transform so FindChildren works before
	/// Awake, then shows the cannon at startAngle.
	/// </summary>
	[ExecuteInEditMode]
	private void OnValidate()
	{
		this._transform = transform;
		this.FindChildren();
		this.mGUN.localEulerAngles = new Vector3(0f, 0f, this.startAngle);
	}
	//---------------------------------------------------
	public override void Awake()
	{
		base.Awake();

		Thing.State active;
		this.states.TryGetValue(this.StateActive, out active);
		active.update = new Action(this.MovingUpdate);

		Thing.State stopped;
		this.states.TryGetValue(this.StateStopped, out stopped);
		stopped.update = new Action(this.StoppedUpdate);

		// Any scene object named KillGuns stops this truck from firing, from Awake on.
		if (GameObject.Find("KillGuns") != null)
		{
			shootingDisabled = true;
		}
	}
	//---------------------------------------------------
	protected virtual void FindChildren()
	{
		// Children are matched by exact name, and a missing one leaves its field null. mChildren
		// lists every child for ChildrenOut.
		this.mChildren = new GameObject[this._transform.childCount];

		for (int i = 0; i < this._transform.childCount; i++)
		{
			Transform child = this._transform.GetChild(i);

			this.mChildren[i] = child.gameObject;

			if (this.mChildren[i].name == "BackWheel1")
				this.mBW1 = child;

            if (this.mChildren[i].name == "BackWheel2")
                this.mBW2 = child;

            if (this.mChildren[i].name == "FrontWheel")
                this.mFW1 = child;

            if (this.mChildren[i].name == "Cannon")
                this.mGUN = child;
        }
    }
	//---------------------------------------------------
	public override void Start()
	{
		// The cannon fires its first shotCountBetweenPositions shots where it stands, then turns
		// toward this side.
		this.nextThreeWayPosition = upFirst ? -1 : 1;
		this.FindChildren();
		zeppy_transform = GameController.instance.zeppelin.transform;
		zeppy_rigidbody2D = zeppy_transform.GetComponent<Rigidbody2D>();

		base.Start();
	}
	//---------------------------------------------------
	public override void DoApplyDamage(Damage damage)
	{
		// Checked before the base applies the hit, while hitPoints still holds the old value: 30
		// hit points against strength 30 starts the break-up.
		if (this.hitPoints <= damage.strength)
			StartCoroutine(this.ChildrenOut());

		base.DoApplyDamage(damage);
	}
	//---------------------------------------------------
	public void StopShooting() {
		this.shootingDisabled = true;
	}
	//---------------------------------------------------
	protected IEnumerator ChildrenOut()
	{            
		int size = mChildren.Length;

		for (int i = 0; i < size; i++)
		{
			mChildren[i].transform.parent = null;

			Rigidbody2D riggy = mChildren[i].AddComponent<Rigidbody2D>();
			// The sideways push grows with the child's x offset from the truck, and the random
			// factor of -2 to 6 mostly pushes it outward.
			float xforce = (mChildren[i].transform.position.x - this.transform.position.x) * UnityEngine.Random.Range(-2f, 6f);
			riggy.AddForce(new Vector2(xforce, UnityEngine.Random.Range(0f, 14f)), ForceMode2D.Impulse);
			riggy.AddTorque(UnityEngine.Random.Range(-10f, 10f), ForceMode2D.Impulse);
		}

		// Each detached child is destroyed 4 s later, scheduled now: the truck is destroyed this
		// frame, so this coroutine never resumes.
		for (int i = 0; i < size; i++)
		{
			GameObject.Destroy(mChildren[i], 4);
		}

		yield return null;
	}
	//---------------------------------------------------
	protected void FlakJacket()
	{
		if (Time.time - lastShotTime > timeBetweenShots)
			Shoot();

		float newAngle = mGUN.localEulerAngles.z;

		// localEulerAngles.z reads 0 to 360. Below 1 the cannon turns down and wraps to about 359.
		// It keeps turning down until it drops below 290, where it reverses and rises until it
		// wraps past 360 again. The sweep stays between about 289 and 360 degrees.
		if (newAngle < 1f)
			pingpongRotate = -1;
		else if (newAngle < 290f)
			pingpongRotate = 1;

		mGUN.Rotate(0f, 0f, pingpongRotate);
	}
	//---------------------------------------------------
	protected void AimLikeSimoHayha()
	{
		Vector3 zeppy_velocity = zeppy_rigidbody2D.velocity;
		// Leads the zeppelin by 2.5 s of its current velocity.
		Vector3 zeppy_targetPosition = zeppy_transform.position + zeppy_velocity * 2.5f;

        Vector3 startPos = mGUN.position - mGUN.right;
		float zeppy_distance = 0.1f;

		// Add in how much the bullet drops in travel, then aim for that
		Vector3 zeppy_difference = (zeppy_targetPosition - startPos - (Vector3)Physics2D.gravity * zeppy_distance * 2.5f * 2.5f / 2f) / 2.5f;
		// Vector3.Angle is unsigned (0 to 180), so the cannon gets the negated angle from the
		// world's left.
		float angle = -Vector3.Angle(-Vector3.right, zeppy_difference);

		mGUN.localEulerAngles = new Vector3(0f, 0f, angle);

		if (Time.time - lastShotTime > timeBetweenShots)
			Shoot(zeppy_difference);
	}
	//---------------------------------------------------
	protected void AimLikeStevieWonder()
	{
		if (Time.time - lastShotTime > timeBetweenShots)
			Shoot();

		// Leads the zeppelin by 2 s; the shot above uses the cannon's angle from the frame before.
		Vector2 zeppy_targetPosition = (Vector2) zeppy_transform.position + 2 * zeppy_rigidbody2D.velocity;
		Vector2 zeppy_difference = zeppy_targetPosition - (Vector2) mGUN.position;
		float angle = Vector3.Angle(-_transform.right, zeppy_difference);
		// The cannon turns at most aimSpeed degrees per second toward the lead point, so it
		// visibly tracks it.
		float target = Mathf.MoveTowardsAngle(mGUN.eulerAngles.z, 360f - angle, aimSpeed * Time.deltaTime);
		mGUN.eulerAngles = new Vector3(0, 0, target);
    }
	//---------------------------------------------------
	protected void ThreeWay()
	{
		// Shoot runs only in the counting branch, so the cannon is silent while turning.
		// lastShotTime does not change while turning, so the timer gate stays open until the
		// cannon arrives.
		if (Time.time - lastShotTime > timeBetweenShots)
		{
			if (curShotCount < shotCountBetweenPositions)
			{
				Shoot();
				curShotCount++;
			}
			else
			{
				// eulerAngles reads 0..360, so a side is reached by the signed difference to it.
				float gunAngle = mGUN.eulerAngles.z;
				if (nextThreeWayPosition == -1)
				{
					// A positive delta means the cannon is still above the lower side. It turns
					// until it gets there, then takes the middle as the next position and the
					// upper side as the one after.
					if (Mathf.DeltaAngle(startAngle - angleDifference, gunAngle) > 0)
					{
						float target = Mathf.MoveTowardsAngle(mGUN.eulerAngles.z, startAngle - angleDifference, aimSpeed * Time.deltaTime);
						mGUN.eulerAngles = new Vector3(0, 0, target);
					}
					else
					{
						nextThreeWayPosition = 0;
						nextNextThreeWayPosition = 1;
						curShotCount = 0;
					}
				}
				else if (nextThreeWayPosition == +1)
				{
					if (Mathf.DeltaAngle(gunAngle, startAngle + angleDifference) > 0)
					{
						float target = Mathf.MoveTowardsAngle(mGUN.eulerAngles.z, startAngle + angleDifference, aimSpeed * Time.deltaTime);
						mGUN.eulerAngles = new Vector3(0, 0, target);
					}
					else
					{
						nextThreeWayPosition = 0;
						nextNextThreeWayPosition = -1;
						curShotCount = 0;
					}
				}
				else
				{
					// The visit order is middle, lower, middle, upper, repeating, with upFirst
					// choosing which side comes first.
					if (!Mathf.Approximately(gunAngle, startAngle))
					{
						float target = Mathf.MoveTowardsAngle(mGUN.eulerAngles.z, startAngle, aimSpeed * Time.deltaTime);
						mGUN.eulerAngles = new Vector3(0, 0, target);
					}
					else
					{ // Middle -> Next position
						nextThreeWayPosition = nextNextThreeWayPosition;
						curShotCount = 0;
					}  


				}
			}
		}
	}
	//---------------------------------------------------
	private void ShootingUpdate()
	{
		// Only a zeppelin more than 40 units ahead in x switches the truck to its default state,
		// which stops this firing.
		if (zeppy_transform.position.x - transform.position.x > 40)
		{
			this.SetState(this.StateDefault);
		}
		else
		{ 
			switch (shootingMode)
			{
				case ShootingMode.PingPong:
					this.FlakJacket();
					break;
				case ShootingMode.Aim:
					this.AimLikeStevieWonder();
					break;
				case ShootingMode.BrutalSniper:
					this.AimLikeSimoHayha();
					break;
				case ShootingMode.ThreeWayIsTheBestWay:
					this.ThreeWay();
					break;
				default:

					if (Time.time - lastShotTime > timeBetweenShots)
						this.Shoot();

					break;
			}
		}           
	}
	//---------------------------------------------------
	public void StoppedUpdate()
	{
		if (this.shootWhenStopped)
			this.ShootingUpdate();
	}
	//---------------------------------------------------
	public virtual void MovingUpdate()
	{
		// The wheels spin only when all three were found, turning 1.5 × speed degrees per frame.
		if (this.mBW1 != null && this.mBW2 != null && this.mFW1 != null)
		{
			this.mBW1.Rotate(new Vector3(0f, 0f, -this.speed * 1.5f));
			this.mBW2.Rotate(new Vector3(0f, 0f, -this.speed * 1.5f));
			this.mFW1.Rotate(new Vector3(0f, 0f, -this.speed * 1.5f));
		}

		this.ShootingUpdate();
		base.MovingUpdate();
	}
	//---------------------------------------------------
	public virtual void Shoot(Vector3? velocity = null)
	{
		if (Zeppelin.isDead || shootingDisabled)
			return;

		// ±0.1 s of jitter on the clock: with timeBetweenShots 0.4, the gaps between shots range
		// from about 0.3 to 0.5 s.
		lastShotTime = Time.time + UnityEngine.Random.Range(-0.1f, 0.1f);

		// The muzzle is one unit along -right from the cannon pivot, and shots leave in that
		// direction.
		Vector3 pos = mGUN.position - mGUN.right;
		GameObject shot = ObjectPool.GetObject(shotPrefab, pos);
		GameObject smoke = ObjectPool.GetObject(smokePrefab, pos, mGUN.rotation);

		shot.GetComponent<Renderer>().sortingLayerName = "Foreground";
		smoke.GetComponent<Renderer>().sortingLayerName = "Foreground";

		smoke.GetComponent<ParticleSystem>().Emit(pos, -mGUN.right * 2, .75f, .7f, Color.white);

		AudioSource source = AudioController.instance.Play(shotSound, pos);
		if (source != null)
		{
			source.volume = 0.2f;
			source.maxDistance = 60f;
			source.rolloffMode = AudioRolloffMode.Linear;
		}

		// Both objects go back to the pool on timers, the shot after 10 s whether or not it hit.
		ObjectPool.FreeObject(smoke, 1f);
		ObjectPool.FreeObject(shot, 10);

		Rigidbody2D riggy = shot.GetComponent<Rigidbody2D>();

		if (velocity == null)
		{
			// Spray adds a random vertical part. It goes in as a force, so the shot's speed also
			// depends on its mass.
			Vector3 mov = new Vector3(-mGUN.right.x, -mGUN.right.y + UnityEngine.Random.Range(-sprayAmount, sprayAmount), -mGUN.right.z);
			riggy.AddForce(mov * shotSpeedMultiplier);
		}
		else
		{
			// The BrutalSniper launch velocity replaces the force-based shot.
			riggy.velocity = (Vector2) velocity.Value;
		}
	}
}
