/*
 * Vertical banner placement values, with TOP as zero and BOTTOM as one.
 */
using UnityEngine;

public enum iAdGravity{
	TOP		= 0,
	BOTTOM	= 1
}
