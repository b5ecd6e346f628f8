/*
 * Base for pickups that hang from a balloon and run a timed effect. In the default state, a bomb
 * trigger or any damage makes the pickup drop. Activate hides the pickup and enters the active
 * state, whose coroutine StartPowerup shows first-use help, starts the subclass's ActivatePowerup
 * alongside it, and waits for remainingTime to run out. Meanwhile UpdateDuration counts the time
 * down. Entering the expired state calls Deactivate, which starts the subclass's
 * DeactivatePowerup. Subclasses end early by setting remainingTime to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public abstract class Powerup : Thing
{
	public string powerupId;
	public float duration;
	public GameObject explosion;
	public AudioClip[] pickupSounds;
	
	protected PowerupDescription description;
	protected int StateActive;
	protected int StateExpired;
	protected Zeppelin zeppelin;
	protected Balloon balloon;
	protected float startTime;
	protected bool unscaledDuration;
	protected float remainingTime;

	public override void Awake()
	{
		base.Awake();

		states[StateDefault].onTriggerEnter2D = OnTrigger;
		states[StateDefault].applyDamage = DoApplyDamage;

		StateActive = AddState(new State()
		                       {update = UpdateDuration, onStateChangeCoroutine = StartPowerup});

		StateExpired = AddState(new State()
		                        {onStateChange = Deactivate});

		// The balloon is looked up among the children of this object's parent, so a parent
		// transform is required.
		balloon = transform.parent.GetComponentInChildren <Balloon>();
	}
	
	public override void Start()
	{
		base.Start();
		zeppelin = GameController.instance.zeppelin;
		description = GameController.instance.settings.GetPowerup (powerupId);
	}
	
	public virtual void Drop()
	{
		if (balloon == null)
			return;

		balloon.CargoDisconnected();
		// Clearing the reference makes repeat calls return at once. Destroying the joints leaves
		// the pickup free to fall.
		balloon = null;
		var joints = this.GetComponents <Joint2D>();
		foreach (var joint in joints)
			Destroy(joint);
	}

	public virtual void DoApplyDamage(Damage damage)
	{
		Drop();
	}

	public virtual void OnTrigger(Collider2D other)
	{
		if (other.gameObject.CompareTag("bomb"))
		{
			Drop();
			return;
		}
	}

	public virtual void Activate()
	{
		if (balloon != null)
		{
			balloon.CargoDisconnected();
			balloon = null;
		}

		GetComponent <Renderer> ().enabled = false;
		transform.GetChild(0).gameObject.SetActive(false);
		GetComponent <Collider2D> ().enabled = false;

		// unscaledDuration has to be set before this point; both subclasses that use it set it in
		// Awake or Start.
		startTime = unscaledDuration ? Time.unscaledTime : Time.time;
		zeppelin.SetActivePowerup(this);
		SetState(StateActive);
	}

	public virtual void UpdateDuration()
	{
		if (!GameController.instance.isPaused)
			remainingTime -= unscaledDuration ? Time.unscaledDeltaTime : Time.deltaTime;

		// Shown as a fraction; for example, 2.5 seconds left of 10 shows as 0.25.
		UICanvas.Instance.PowerupDuration = remainingTime / duration;
	}

	public virtual IEnumerator StartPowerup()
	{
		if (pickupSounds.Length > 0)
			AudioController.instance.PlayDialogue(pickupSounds[Random.Range(0, pickupSounds.Length)]);
		
		if (!GameController.instance.settings.PowerupUsed(description.id))
		{
			// On first use, time is brought to a stop over 0.25 s of unscaled time, the help is
			// shown, and time then snaps back to full speed.
			var pause = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0, 0.25f)
				.SetUpdate(true);
			yield return pause.WaitForCompletion();
			yield return StartCoroutine(UICanvas.Instance.ShowPowerupHelp(description));
			Time.timeScale = 1;
		}

		UICanvas.Instance.ShowPowerup(description.unlockImage);
		// The duration is set only after any help screen closes, so reading the help does not use
		// up the powerup's time.
		remainingTime = duration;
		StartCoroutine(ActivatePowerup());

		while (remainingTime > 0)
			yield return null;

		// Stop may already have expired the powerup; this check prevents entering the expired
		// state twice.
		if (currentState != StateExpired)
			SetState(StateExpired);
	}
	
	public virtual IEnumerator ActivatePowerup()
	{
		yield break;
	}

	public virtual IEnumerator DeactivatePowerup()
	{
		yield break;
	}
	
	public virtual void Stop()
	{
		// Zeroing the time also ends the wait loop in StartPowerup.
		remainingTime = 0;
		SetState(StateExpired);
	}
	
	public virtual void Deactivate()
	{
		remainingTime = 0;
		zeppelin.activePowerup = null;
		UICanvas.Instance.HidePowerup();
		StartCoroutine(DeactivatePowerup());
	}
}
