/*
 * Delegate shape for handlers that take one BombType and return nothing.
 */
using UnityEngine;

public delegate void BombSelected(BombType bomb);
