/*
 * Implements a ground-crawling truck that spins its three named wheels while moving and, on a
 * lethal hit, throws its active children off as free physics bodies. Awake points the active
 * state's update at MovingUpdate. Start caches the children and wheels before calling base.Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Truck : GroundCrawler {

	private GameObject[] mChildren;
	private Transform mBW1;
	private Transform mBW2;
	private Transform mFW1;

	// Use this for initialization
	override public void Awake () {
		base.Awake();
		Thing.State state;
		states.TryGetValue(StateActive, out state);
		state.update = this.MovingUpdate;
	}

	override public void Start () {
		mChildren = new GameObject[transform.childCount];
		for (int i = 0; i < _transform.childCount; i++) {
			Transform child = _transform.GetChild(i);

			mChildren[i] = child.gameObject;
			if (mChildren[i].name == "BackWheel1") {
				mBW1 = child;
			}

			if (mChildren[i].name == "BackWheel2") {
				mBW2 = child;
			}

			if (mChildren[i].name == "FrontWheel") {
				mFW1 = child;
			}
		}
		base.Start();
	}

	override public void DoApplyDamage(Damage damage) {
		// Checked before base damage reduces hitPoints. A hit counts as lethal when its strength
		// is at least the remaining hit points.
		if (hitPoints <= damage.strength) {
			StartCoroutine( ChildrenOut() );
		}

		base.DoApplyDamage(damage);
	}

	IEnumerator ChildrenOut () {
		int size = mChildren.Length;
		for (int i = 0; i < size; i++) {
			if (mChildren[i] == null || !mChildren[i].activeSelf) {
				continue;
			}
			mChildren[i].transform.parent = null;
			
			Rigidbody2D riggy = mChildren[i].GetComponent<Rigidbody2D>();
			if (riggy == null) {
				riggy = mChildren[i].AddComponent<Rigidbody2D>();
			}
			
			riggy.isKinematic = false;
			// Example: a child 2 units right of the truck gets an x impulse between -4 and 12,
			// mostly pushing it outward.
			float xforce = (mChildren[i].transform.position.x - _transform.position.x) * Random.Range(-2f, 6f);
			riggy.AddForce(new Vector2(xforce, Random.Range(0f, 14f)), ForceMode2D.Impulse);
			riggy.AddTorque(Random.Range(-10f, 10f), ForceMode2D.Impulse);
		}

		// Scheduled now: the truck is destroyed this frame, so this coroutine never resumes.
		for (int i = 0; i < size; i++) {
			Destroy(mChildren[i], 4.0f);
		}

		yield return null;
	}

	public void MovingUpdate () {

		// Each wheel turns 1.5 degrees per unit of speed every update.
		mBW1.Rotate(0f, 0f, -speed * 1.5f);
		mBW2.Rotate(0f, 0f, -speed * 1.5f);
		mFW1.Rotate(0f, 0f, -speed * 1.5f);

		base.MovingUpdate();

	}
}
