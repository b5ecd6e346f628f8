/*
 * An asset that holds the list of zeppelin skins; Get searches the list in order for an id and
 * returns the first match, or null if none match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu]
public class ZeppelinSkinData : ScriptableObject {
	public List<ZeppelinSkin> zeppelinSkins;

	public ZeppelinSkin Get (string id) {
		for (int i = 0; i < zeppelinSkins.Count; i++) {
			// Ids are compared by exact string equality, so duplicate ids resolve to the earliest
			// entry.
			if (zeppelinSkins[i].id == id) {
				return zeppelinSkins[i];
			}
		}
		return null;
	}
}

[Serializable]
public class ZeppelinSkin {
	public string id;
	public Sprite skin;
	public string title;
	public string description;
	public string unlockDescription;
	public ZeppelinSkinUnlockType unlockType;
	public ZeppelinSkinUnlock[] unlockObjectives;
	public int numberOfObjectivesToUnlock = 0;

	public GameObject zeppelinPrefab;
	
}
