/*
 * A ground crawler that reacts when it touches an object tagged tree that has a damageable
 * component. It switches to a cutting state, spawns a particle effect at its cutter offset, and
 * applies damage of strength 1 every frame until the tree reports dead.
 */
using UnityEngine;
using System.Collections;

public class Woodcutter : GroundCrawler {

	public Vector2 cutterOffset;
	public ParticleSystem cuttingEffectPrefab;
	private ParticleSystem cuttingEffect;

	private int StateCutting;

	public override void Awake () {
		base.Awake ();

		// Trigger contacts start a cut only from the active state.
		states [StateActive].onTriggerEnter2D = CheckCuttingTarget;
		StateCutting = AddState (new State () {
			applyDamage = DoApplyDamage,
		});
	}

	public override void DoApplyDamage (Damage damage) {
		// If this hit will kill the woodcutter, the running effect is stopped and destroyed after
		// 0.75 s, so it does not outlive the cutter.
		if (hitPoints <= damage.strength && cuttingEffect != null) {
			cuttingEffect.Stop();
			Destroy (cuttingEffect.gameObject, 0.75f);
		}

		base.DoApplyDamage (damage);
	}

	public void CheckCuttingTarget (Collider2D other) {
		if (other.gameObject.CompareTag ("enemy")) {
			return;
		}

		if (other.gameObject.CompareTag ("tree")) {
			IDamageable target = (IDamageable)other.gameObject.GetComponent (typeof(IDamageable));

			if (target != null) {
				SetState (StateCutting);
				StartCoroutine (CutTarget (target));
			}
		}
	}

	public IEnumerator CutTarget (IDamageable target) {
		Vector3 offset = cutterOffset;
		cuttingEffect = (ParticleSystem)Instantiate (cuttingEffectPrefab, transform.position + offset, cuttingEffectPrefab.transform.rotation);
		cuttingEffect.GetComponent<Renderer> ().sortingLayerName = "Foreground";

		Damage damage = new Damage () {
			type = DamageType.Woodcutter,
			owner = gameObject,
			position = transform.position,
			strength = 1,
		};

		// After the target dies, the effect fades out the same way and the state goes back to
		// active.
		while (!target.IsDead) {
			target.ApplyDamage (damage);

			yield return null;
		}

		cuttingEffect.Stop ();
		Destroy (cuttingEffect.gameObject, 0.75f);
		SetState (StateActive);
	}
}
