/*
 * Predicate shape that takes the other object and 2D collision data and returns a bool.
 */
using UnityEngine;

public delegate bool CollisionDelegate(GameObject other, Collision2D collision);
