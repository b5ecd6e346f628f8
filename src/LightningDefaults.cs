/*
 * Compile-time defaults for lightning: mesh count, thickness, randomness, a fork count range of
 * zero to five, fork deviation and collider thinness.
 */
using UnityEngine;

public static class LightningDefaults
{
	public const int MeshCount = 4;

	public const float Thickness = 1.5f;

	public const float Randomness = 1f;

	public const int ForksMin = 0;

	public const int ForksMax = 5;

	public const float ForkDeviationMax = 1f;

	public const float ColliderThinness = 0.5f;
}
