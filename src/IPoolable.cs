/*
 * Contract with a single Recycle call for objects that get reused.
 */
using UnityEngine;

public interface IPoolable
{
	void Recycle();
}
