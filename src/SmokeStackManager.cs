/*
 * Gathers the particle systems on direct children, draws them in the Foreground layer, and stops
 * them all when this object's Target dies. The listener removes itself after handling that death;
 * OnDestroy removes it too, in case the object is destroyed first.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmokeStackManager : MonoBehaviour
{
	private List<ParticleSystem> effects;
	private Target myTarget;
	
	public void Start()
	{
		myTarget = GetComponent<Target>();
		effects = new List<ParticleSystem>();
		for (int i = 0; i < transform.childCount; i++) 
		{
			Transform child = transform.GetChild(i);
			ParticleSystem ps = child.GetComponent<ParticleSystem>();
			if (ps != null) 
			{
				ps.GetComponent<Renderer>().sortingLayerName = "Foreground";
				ps.GetComponent<Renderer>().sortingOrder = 1;
				effects.Add(ps);
			}
		}
		
		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
	}
	
	private void OnTargetDead(TargetDeadEvent e)
	{
		// Deaths of other targets are ignored.
		if (e.target == myTarget)
		{
			for (int i = 0; i < effects.Count; i++) 
			{
				effects[i].Stop();
			}
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
		}
	}

	private void OnDestroy()
	{
		if (Events.instance != null)
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
	}
}
