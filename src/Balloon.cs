/*
 * A poppable balloon Thing. In the default state, a touch from a Player-tagged object or any
 * applied damage raises BalloonPoppedEvent and pops it. Pop scores the kill, shows a popup, plays
 * sound and an explosion, spins a sibling named Mine and destroys the balloon. Once the game state
 * first becomes Playing, a balloon with bobbing or drift set drives its Rigidbody2D each frame
 * until it dies or loses its cargo.
 */
using UnityEngine;
using System.Collections;

public class BalloonPoppedEvent : GameEvent
{
	public Balloon balloon;
	public Damage damage;
	public bool poppedByZeppelin;   
}

public class Balloon : Thing {

	/// <summary>
	/// Multiplies the bob velocity in Move.
	/// </summary>
	private const float fudgeFactor = 5;
	public GameObject balloonExplosion;
	public int basePointValue;
	public GameObject scoreTextPrefab;
	public float bobAmplitude = 0;
	public float bobFrequency = 0;
	public Vector2 constantVelocity;

	private bool isCargoConnected = false;

	public override void Awake()
	{
		base.Awake();
		this.states[this.StateDefault].onTriggerEnter2D = new System.Action<Collider2D>(this.OnTrigger);
		this.states[this.StateDefault].applyDamage = new System.Action<Damage>(this.DoApplyDamage);
		this.isCargoConnected = true;
	}

	public override void Start()
	{
		base.Start();
		Events.instance.AddListener<GameStateChangedEvent>(this.OnStateChange);
	}

	public void OnDisable()
	{
		if (Events.instance != null)
		{
			Events.instance.RemoveListener<GameStateChangedEvent>(this.OnStateChange);
		}
	}

	private void OnStateChange(GameStateChangedEvent e)
	{
		if (e.state == GameState.Playing)
		{
			// Move starts only when a bob or drift is set; the listener is removed after the first
			// Playing state either way.
			if ((bobAmplitude != 0 && bobFrequency != 0) || constantVelocity != Vector2.zero)
                StartCoroutine(Move());

			Events.instance.RemoveListener<GameStateChangedEvent>(this.OnStateChange);
		}
	}

	public void OnTrigger(Collider2D other)
	{
		if (other.gameObject.CompareTag("Player"))
		{
			Damage dam = new Damage();
			dam.type = DamageType.Bomb;
			dam.owner = other.gameObject;
			dam.position = this.transform.position;
			dam.startPosition = this.transform.position;
			// A pop by contact uses a fixed strength of 100, owned by the player object that
			// touched it.
			dam.strength = 100;
			
			Events.instance.Raise(new BalloonPoppedEvent { balloon = this, damage = dam, poppedByZeppelin = true });
			this.Pop(dam, true);
		}
	}

	public void DoApplyDamage(Damage dam)
	{
		Events.instance.Raise(new BalloonPoppedEvent { balloon = this, damage = dam, poppedByZeppelin = false });
		this.Pop(dam, false);
	}

	public void CargoDisconnected()
	{
		this.isCargoConnected = false;
	}

	IEnumerator Move()
	{
		Rigidbody2D rb = GetComponent<Rigidbody2D>();

		while (!IsDead && isCargoConnected)
		{
			Vector2 v = Vector2.zero;
            if (bobAmplitude != 0 && bobFrequency != 0)
            {
				// PingPong goes from 0 up to bobAmplitude and back, and subtracting half centres
				// it: amplitude 2 gives -1 to 1, which is then scaled by deltaTime and
				// fudgeFactor.
				v.y = (Mathf.PingPong((Time.time * bobFrequency), bobAmplitude) - (bobAmplitude * 0.5f)) * Time.deltaTime * fudgeFactor;
            }

			v += constantVelocity * Time.deltaTime;

			// The velocity is set outright each frame, replacing whatever physics gave the body.
			rb.velocity = v;

			yield return null;
		}
	}

	private void Pop(Damage damage, bool poppedByZeppelin)
	{        
		// A zeppelin pop passes four times the base value: base 25 gives 100 to CalculateScore.
		int score = GameController.instance.CalculateScore(damage, poppedByZeppelin ? basePointValue * 4 : basePointValue, 1);

		ScorePopup popup = ObjectPool.GetObject(scoreTextPrefab, transform.position).GetComponent<ScorePopup>();
		popup.ShowPopup(score, ScorePopupType.Score, damage);

		AudioSource audio = AudioController.instance.Play(explosionSound, transform.position, false, UnityEngine.Random.Range(0.8f, 1.2f));

		if (audio != null)
		{
			audio.minDistance = 10f;
			audio.volume = 0.4f;
		}

		GameObject explosion = ObjectPool.GetObject(balloonExplosion, transform.position, transform.rotation);
		ObjectPool.FreeObject(explosion, 2);

		// Clears isCargoConnected, which ends the Move loop.
		CargoDisconnected();

		// Looks for a sibling named "Mine" through the parent, so the balloon is expected to have
		// a parent.
		Transform mine = transform.parent.Find("Mine");
		if (mine != null && mine.gameObject.activeSelf)
			mine.GetComponent<Rigidbody2D>().AddTorque(UnityEngine.Random.Range(-8f, 8f), ForceMode2D.Impulse);
		
		Destroy(gameObject);
	}
}
