/*
 * Bool-returning handler for a death reason, plus numbered reasons with None as zero.
 */
using UnityEngine;

public delegate bool DeathDelegate(DeathReason reason);

public enum DeathReason
{
	None = 0,
	Crash = 1,
	Shot = 2,
	Lightning = 3,
	Mine = 4
}
