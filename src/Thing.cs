/*
 * Provides a state-machine base for damageable objects, plus ThingDeadEvent, which pairs a Thing
 * with its killing Damage. Subclasses register State objects through AddState after base Awake.
 * SetState copies a state's callbacks into private fields, and Update, ApplyDamage and the 2D
 * trigger and collision messages forward to those fields. Awake registers the default and dead
 * states. Start enters the default state only if no state was set earlier.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ThingDeadEvent : GameEvent {
	public Thing thing;
	public Damage damage;
}

public abstract class Thing : MonoBehaviour, IDamageable {

	public int hitPoints;
	public int HitPoints{ get { return hitPoints; }}

	/// <summary>
	/// Being dead means nothing more than the current state being StateDead.
	/// </summary>
	public bool IsDead{ get { return _currentState==StateDead; } }
	[HideInInspector]
	public DamageReceivedDelegate OnDamageReceived { get; set; }

	public AudioClip explosionSound;
	public AudioClip ExplosionSound{ get { return explosionSound; }}

	/// <summary>
	/// A null callback means that message does nothing while this state is active.
	/// </summary>
	public class State {
		public int id;
		public System.Action onStateChange;
		public CoroutineDelegate onStateChangeCoroutine;
		public System.Action update;
		public System.Action<Damage> applyDamage;
		public System.Action<Collider2D> onTriggerEnter2D;
		public System.Action<Collision2D> onCollisionEnter2D;
		public State(){
			id = 0;
			onStateChange = null;
			onStateChangeCoroutine = null;
			update = null;
			applyDamage = null;
			onTriggerEnter2D = null;
			onCollisionEnter2D = null;
		}
	}
	/// <summary>
	/// Returns the enumerator so SetState can start it on this component and keep it in
	/// currentStateCoroutine.
	/// </summary>
	public delegate IEnumerator CoroutineDelegate();

	/// <summary>
	/// The last id handed out; ids start at 1, so a state of 0 means none has been set.
	/// </summary>
	private int maxStateId;
	private System.Action stateUpdate;
	private System.Action<Damage> stateApplyDamage;
	private System.Action<Collider2D> stateOnTriggerEnter2D;
	private System.Action<Collision2D> stateOnCollisionEnter2D;

	internal int previousState;
	private int _currentState;
	protected IEnumerator currentStateCoroutine;
	[HideInInspector]
	public float stateStartTime;
	
	internal int StateDefault;
	internal int StateDead;

	protected Dictionary<int, State> states;

	public int currentState {
		get { return _currentState; }
		set { SetState(value); }
	}

	/// <summary>
	/// Needs the dictionary from base Awake; a subclass must call base.Awake before adding states.
	/// </summary>
	protected int AddState(State newState){
		int key = ++maxStateId;
		newState.id = key;
		states.Add(key, newState);
		return key;
	}

	public void SetState(int stateId){
		previousState = _currentState;
		_currentState = stateId;
		// An unregistered id throws KeyNotFoundException here. Re-entering the current state
		// reruns its entry callbacks.
		State newState = states[stateId];
		stateUpdate = newState.update;
		stateApplyDamage = newState.applyDamage;
		stateOnTriggerEnter2D = newState.onTriggerEnter2D;
		stateOnCollisionEnter2D = newState.onCollisionEnter2D;

		if (newState.onStateChange!=null)
			newState.onStateChange();

		// delegate allows us to call coroutine Start() on superclass but don't assign
		// the coroutine inside superclass - assign it here instead
		if (newState.onStateChangeCoroutine!=null){
			currentStateCoroutine = newState.onStateChangeCoroutine();
			StartCoroutine(currentStateCoroutine);
		} else
			currentStateCoroutine = null;

		// The start time is taken after the entry callbacks have run.
		stateStartTime = Time.time;
	}

	public virtual void Awake() {
		states = new Dictionary<int, State>();
		StateDefault = AddState(new State());
		StateDead = AddState(new State());
	}

	public virtual void Start() {
		// make sure we're default as we might have been already set by a subclass or the inspector
		if (_currentState==0)
			SetState(StateDefault);
	}

	// inheritance - don't define an Update()
	public void Update() {
		if (stateUpdate!=null)
			stateUpdate();
	}
	
	public void ApplyDamage(Damage damage){
		if (stateApplyDamage!=null)
			stateApplyDamage(damage);
	}

	public void OnTriggerEnter2D(Collider2D other){
		if (stateOnTriggerEnter2D!=null)
			stateOnTriggerEnter2D(other);
	}

	public void OnCollisionEnter2D(Collision2D other){
		if (stateOnCollisionEnter2D!=null)
			stateOnCollisionEnter2D(other);
	}
}
