/*
 * Handler shape that can change both the bomb type and the launch speed in place through ref.
 */
using UnityEngine;

public delegate void LaunchBombDelegate(ref BombType bomb, ref Vector2 launchSpeed);
