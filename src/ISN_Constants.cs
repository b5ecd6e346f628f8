/*
 * Small platform enums; ISN_Bool maps Yes to zero and No to one, and ISN_InterfaceIdiom's
 * Undefined is -1.
 */
using UnityEngine;

public enum ISN_Bool {
	
	Yes = 0,
	No = 1
}

public enum ISN_ImageSource {
	Library = 0,
	Album = 1,
	Camera = 2
}

public enum ISN_InAppType {
	Consumable = 0,
	NonConsumable = 1
}

public enum ISN_InterfaceIdiom {
	Phone = 0,
	Pad = 1,
	Undefined = -1
}
