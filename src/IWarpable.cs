/*
 * Contract for objects that Warp moves by a Vector3 offset.
 */
using UnityEngine;

public interface IWarpable
{
	void Warp(Vector3 offset);
}
