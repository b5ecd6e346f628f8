/*
 * Band variants; None is zero, so unset fields read as None.
 */
using UnityEngine;

public enum RubberBandType
{
	None,
	Type1,
	Type2
}
