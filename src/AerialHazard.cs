/*
 * Base for flying hazards on the state machine of Thing. Awake registers hovering, flying and
 * plummeting states, and subclasses supply their per-frame and collision logic. A hazard with
 * waitsForZeppelin waits in the default state behind a generated trigger line until the player
 * crosses it, and then starts hovering. Damage in the default, hovering and flying states runs
 * through DoApplyDamage. On lethal damage it switches to plummeting, raises a death event and
 * shows a score popup.
 */
using UnityEngine;


public abstract class AerialHazard : Thing {

	public bool waitsForZeppelin;
	public float zeppelinTriggerX;
	public float hoverTimer;
	public bool hoverAtFlyAltitude;
	public Vector2 flyVector;

	[HideInInspector] public Transform myTransform;

	protected int StateHovering;
	protected int StateFlying;
	protected int StatePlummeting;

	public GameObject scoreTextPrefab;
	public int basePointValue = 10;
	public int multiplierFactor = 1;

	public float flyAltitude= 10.0f;

	protected GameObject startTrigger;


	public override void Awake() {
		base.Awake();
		this.states[StateDefault].applyDamage = DoApplyDamage;
		// The returned indices are kept in fields because SetState addresses states by index; the
		// plummeting state sets no damage or trigger handler.
		this.StateHovering = this.AddState(new State() { update = HoveringUpdate, applyDamage = DoApplyDamage, onTriggerEnter2D = OnCollision });
		this.StateFlying = this.AddState(new State() { update = FlyingUpdate, applyDamage = DoApplyDamage, onTriggerEnter2D = OnCollision });
		this.StatePlummeting = this.AddState(new State() { update = FallingUpdate });
		this.myTransform = this.transform;
	}

	public override void Start() {
		if (this.waitsForZeppelin) {
			GameObject triggerObject = new GameObject("StartTrigger");
			triggerObject.transform.parent = this.transform;
			// Setting position after parenting puts the trigger at world x zeppelinTriggerX and
			// world y 0, with the edge points running 50 units below and above it in its local
			// space.
			triggerObject.transform.position = new Vector3(this.zeppelinTriggerX, 0.0f, 0.0f);
			triggerObject.layer = LayerMask.NameToLayer("Level");
			EdgeCollider2D edge = triggerObject.AddComponent<EdgeCollider2D>();
			edge.points = new Vector2[] { new Vector2(0f, -50f), new Vector2(0f, 50f) };
			edge.isTrigger = true;
			this.states[StateDefault].onTriggerEnter2D = OnZeppelinTriggerEnter;
			this.SetState(StateDefault);
			this.startTrigger = triggerObject;

		} else {
			this.SetState(StateHovering);
		}
	}

	public abstract void HoveringUpdate();

	public abstract void FlyingUpdate();

	public abstract void FallingUpdate();

	public abstract void OnCollision(Collider2D other);

	private bool omaeWaMouShindeiru;

	/// <summary>
	/// The flag makes repeated calls do nothing, so the dead state and the delayed Destroy are
	/// requested once; t is the delay in seconds.
	/// </summary>
	public void Die(float t) {
		if (this.omaeWaMouShindeiru) {
			return;
		}
		SetState(StateDead);
		GameObject.Destroy(this.gameObject, t);
		this.omaeWaMouShindeiru = true;
	}

	public void OnDrawGizmosSelected() {
		if (this.waitsForZeppelin) {
			Gizmos.color = Color.green;
			Gizmos.DrawLine(new Vector2(this.zeppelinTriggerX, this.transform.position.y - 5.0f), new Vector2(this.zeppelinTriggerX, this.transform.position.y + 5.0f));
		}
	}

	public void OnZeppelinTriggerEnter(Collider2D other) {
		if (other.gameObject.CompareTag("Player")) {
			this.SetState(StateHovering);
			GameObject.Destroy(this.startTrigger);
		}
	}

	public virtual void DoApplyDamage(Damage damage) {
		this.hitPoints -= damage.strength;

		if (this.OnDamageReceived != null) {
			this.OnDamageReceived(damage);
		}

		// Hit points at or below zero fall through: 10 hit points and a strength-12 hit leave -2,
		// which counts as lethal.
		if (this.hitPoints > 0) {
			return;
		}

		SetState(StatePlummeting);
		Events.instance.Raise(new ThingDeadEvent() { thing = this, damage = damage });

		int score = GameController.instance.CalculateScore(damage, basePointValue, multiplierFactor);
		Bounds hBounds = this.GetComponent<Renderer>().bounds;
		// The popup sits at the top centre of the renderer bounds, at z 0.5.
		Vector3 scorePos = new Vector3(hBounds.center.x, hBounds.center.y + hBounds.extents.y, 0.5f);
		ScorePopup popup = ObjectPool.GetObject(scoreTextPrefab, scorePos).GetComponent<ScorePopup>();
		popup.ShowPopup(score, ScorePopupType.Score, damage);
	}
}
