/*
 * Tracks deaths against two configured lists and an optional tag. Any death of a nontarget removes
 * the goal trigger and stops listening. Success comes from counting qualifying kills up to
 * numberOfTargets, or from destroying a percentage of the listed targets. Once success is set, the
 * player completes the objective by entering the goal trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandsharkWithoutTreesObjective : LevelObjective 
{
	public string nontargetTag;
	public GameObject[] nontargets;
	
	public GameObject[] targets;
	public float requiredPercentage;
	
	public int numberOfTargets;
	
	public DamageType requiredDamageType;

	List<GameObject> nontargetList;
	List<GameObject> targetList;

	int numberDestroyed;
	bool success;
	
	public void Start()
	{
		SetupGoalTrigger();
		
		// Working copies, so removing destroyed targets leaves the configured arrays intact;
		// CheckTargetCount still measures against targets.Length.
		nontargetList = new List<GameObject>(nontargets);
		targetList = new List<GameObject>(targets);
		
		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
		Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
	}
	
	public void OnDestroy()
	{
		if (Events.instance != null)
		{
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}
	
	public new void OnTriggerEnter2D (Collider2D other) {
		if (other.gameObject.CompareTag("Player") && success)
		{
			ObjectiveComplete();
			Destroy(goalTrigger);

			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}

	public void OnTargetDead(TargetDeadEvent e)
	{
		// The tag check is skipped when nontargetTag is empty.
		if (nontargetTag != string.Empty && e.target.CompareTag (nontargetTag))
			Fail();
		
		if (nontargetList.Contains(e.target.gameObject))
			Fail();
		
		// Count mode: an empty target list lets any death with the required damage type count
		// toward numberOfTargets.
		if (numberOfTargets > 0)
		{
			if (targetList.Count > 0 && !targetList.Contains(e.target.gameObject))
				return;

			if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType)
			{
				++numberDestroyed;
				
				if (numberDestroyed >= numberOfTargets)
				{
					success = true;
					Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
					Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
				}
			}
			
			return;
		}
		
		// Percentage mode: only listed targets count, and each is removed once so it cannot count
		// twice.
		if (!targetList.Contains(e.target.gameObject))
			return;
		
		if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType)
		{
			targetList.Remove(e.target.gameObject);
		
			CheckTargetCount();
		}
	}
	
	public void OnThingDead(ThingDeadEvent e)
	{
		if (nontargetTag != string.Empty && e.thing.CompareTag (nontargetTag))
			Fail();
		
		if (nontargetList.Contains(e.thing.gameObject))
			Fail();

		if (numberOfTargets > 0)
		{
			if (targetList.Count > 0 && !targetList.Contains(e.thing.gameObject))
				return;

			if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType)
			{
				if (++numberDestroyed == numberOfTargets)
				{
					success = true;
					Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
					Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
					return;
				}
			}

			return;
		}
		
		if (!targetList.Contains(e.thing.gameObject))
			return;

		if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType)
		{
			targetList.Remove(e.thing.gameObject);
			
			CheckTargetCount();
		}
	}
	
	/// <summary>
	/// Removes the goal trigger so the player can no longer complete the objective through it.
	/// </summary>
	private void Fail()
	{
		Destroy(goalTrigger);
		Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
		Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
	}

	private void CheckTargetCount()
	{
		// Example: with 4 targets and 1 left, (4-1)*100/4 = 75, which passes a requiredPercentage
		// of 75. The 100f keeps the division in floating point.
		if ((targets.Length - targetList.Count) * 100f / targets.Length >= requiredPercentage)
		{
			success = true;
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}
}
