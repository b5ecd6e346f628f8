/*
 * Value type pairing a 2D center with a rubble GameObject; copies share that object.
 */
using UnityEngine;

public struct BuildingPiece
{
	public Vector2 center;

	public GameObject rubble;
}
