/*
 * Asset that lists the powerup descriptions. Each entry pairs an id with display text, an unlock
 * image, a prefab and an unlock cost.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PowerupData : ScriptableObject
{
	public List <PowerupDescription> powerups;
}

[System.Serializable]
public class PowerupDescription
{
	public string id;
	public string displayName;
	public Sprite unlockImage;
	public Vector2 imageOffset;
	[TextArea(3, 7)]
	public string helpText;
	public GameObject prefab;
	public int bananasToUnlock;
}
