using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pools of inactive instances, one per prefab, also found by the prefab's name. GetObject hands an
/// instance out active and calls IPoolable.Recycle on its components; FreeObject takes it back.
/// </summary>
public static class ObjectPool
{
	class Pool
	{
		public GameObject prefab;
		public List<GameObject> free = new List<GameObject>();
		public List<GameObject> inUse = new List<GameObject>();
	}

	class DelayedFree
	{
		public GameObject obj;
		public float time;
		public int handOut;
	}

	/// <summary>
	/// Runs the delayed frees in scaled time, as Destroy(obj, delay) would.
	/// </summary>
	class PoolTimer : MonoBehaviour
	{
		public void Update()
		{
			foreach (DelayedFree d in delayed.ToArray()) {
				if (Time.time < d.time) {
					continue;
				}
				delayed.Remove(d);
				// Dropped when the object was freed and handed out again in the meantime.
				int handOut;
				if (d.obj != null && handOuts.TryGetValue(d.obj, out handOut) && handOut == d.handOut && d.obj.activeSelf) {
					FreeObject(d.obj);
				}
			}
		}
	}

	static readonly Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();
	static readonly Dictionary<GameObject, Pool> owners = new Dictionary<GameObject, Pool>();
	static readonly Dictionary<GameObject, int> handOuts = new Dictionary<GameObject, int>();
	static readonly List<DelayedFree> delayed = new List<DelayedFree>();
	static PoolTimer timer;

	static Pool GetPool(GameObject prefab)
	{
		Pool pool;
		if (!pools.TryGetValue(prefab, out pool)) {
			pool = new Pool { prefab = prefab };
			pools[prefab] = pool;
		}
		return pool;
	}

	// Clones come out inactive, so their Awake waits for the first hand-out.
	static GameObject Create(Pool pool)
	{
		bool wasActive = pool.prefab.activeSelf;
		pool.prefab.SetActive(false);
		GameObject obj = (GameObject)Object.Instantiate(pool.prefab, pool.prefab.transform.position, pool.prefab.transform.rotation);
		pool.prefab.SetActive(wasActive);
		obj.name = pool.prefab.name;
		owners[obj] = pool;
		return obj;
	}

	public static void AddPool(GameObject prefab, int count)
	{
		if (prefab == null) {
			return;
		}
		Pool pool = GetPool(prefab);
		pool.free.RemoveAll(o => o == null);
		for (int i = pool.free.Count; i < count; ++i) {
			pool.free.Add(Create(pool));
		}
	}

	public static GameObject GetObject(GameObject prefab)
	{
		return GetObject(prefab, prefab.transform.position, prefab.transform.rotation);
	}

	public static GameObject GetObject(GameObject prefab, Vector3 position)
	{
		return GetObject(prefab, position, prefab.transform.rotation);
	}

	public static GameObject GetObject(string prefabName, Vector3 position, Quaternion rotation)
	{
		foreach (Pool p in pools.Values) {
			if (p.prefab != null && p.prefab.name == prefabName) {
				return GetObject(p.prefab, position, rotation);
			}
		}
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		return prefab == null ? null : GetObject(prefab, position, rotation);
	}

	public static GameObject GetObject(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		Pool pool = GetPool(prefab);
		pool.free.RemoveAll(o => o == null);
		GameObject obj;
		if (pool.free.Count > 0) {
			obj = pool.free[pool.free.Count - 1];
			pool.free.RemoveAt(pool.free.Count - 1);
		}
		else {
			obj = Create(pool);
		}
		pool.inUse.Add(obj);
		int handOut;
		handOuts.TryGetValue(obj, out handOut);
		handOuts[obj] = handOut + 1;

		obj.transform.parent = null;
		obj.transform.position = position;
		obj.transform.rotation = rotation;
		obj.SetActive(true);
		foreach (IPoolable poolable in obj.GetComponents<IPoolable>()) {
			poolable.Recycle();
		}
		return obj;
	}

	public static void FreeObject(GameObject obj)
	{
		if (obj == null) {
			return;
		}
		Pool pool;
		if (!owners.TryGetValue(obj, out pool)) {
			Object.Destroy(obj);
			return;
		}
		obj.SetActive(false);
		obj.transform.parent = null;
		if (pool.inUse.Remove(obj)) {
			pool.free.Add(obj);
		}
	}

	public static void FreeObject(GameObject obj, float delay)
	{
		if (obj == null) {
			return;
		}
		if (timer == null) {
			timer = new GameObject("ObjectPool").AddComponent<PoolTimer>();
		}
		int handOut;
		handOuts.TryGetValue(obj, out handOut);
		delayed.Add(new DelayedFree { obj = obj, time = Time.time + delay, handOut = handOut });
	}

	/// <summary>
	/// Moves the objects in use that lie in the view (camMin..camMax) by offset when the level
	/// loops; children move with their parents, and each IWarpable is told of the move.
	/// </summary>
	public static void WarpVisible(Vector2 camMin, Vector2 camMax, Vector3 offset)
	{
		var warped = new List<GameObject>();
		foreach (Pool pool in pools.Values) {
			pool.inUse.RemoveAll(o => o == null);
			foreach (GameObject obj in pool.inUse) {
				Vector3 p = obj.transform.position;
				if (obj.activeInHierarchy && p.x >= camMin.x && p.x <= camMax.x && p.y >= camMin.y && p.y <= camMax.y) {
					warped.Add(obj);
				}
			}
		}
		foreach (GameObject obj in warped) {
			if (obj.transform.parent == null) {
				obj.transform.position += offset;
			}
			foreach (IWarpable w in obj.GetComponents<IWarpable>()) {
				w.Warp(offset);
			}
		}
	}
}
