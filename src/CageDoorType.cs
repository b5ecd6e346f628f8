/*
 * Door behaviour choices; None comes first, so it is the default value.
 */
using UnityEngine;

public enum CageDoorType
{
	None,
	DoubleDoorSlide,
	SingleDoorSlideLeft,
	SingleDoorSlideRight,
	SingleDoorExplode,
	SingleDoorSlideDown,
	SingleDoorThrowAndBlow,
	SingleDoorSlideUp
}
