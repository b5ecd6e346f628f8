/*
 * Gives each area one chance per level to spawn a random unlocked powerup at a random point inside
 * its rectangle, leaving out any prefabs that area excludes.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PowerupArea
{
	public Rect rect;
	[Tooltip("Range 0..1")]
	public float chanceOfPowerup;
	public List <GameObject> excludePowerups;
}

public class PowerupGenerator : MonoBehaviour
{
	public List <PowerupArea> areas;

	public void Start()
	{
		foreach (PowerupArea area in areas)
		{
			// For example, a chance of 0.3 spawns a powerup in about 30% of runs, and 0 never
			// spawns one.
			if (Random.Range(0, 1.0f) < area.chanceOfPowerup)
				SpawnPowerup(area);
		}
	}

	private void SpawnPowerup(PowerupArea area)
	{
		List<PowerupDescription> powerups = GameController.instance.settings.UnlockedPowerups;
		
		if (powerups.Count == 0)
			return;

		Vector3 pos = new Vector3(Random.Range(area.rect.xMin, area.rect.xMax), Random.Range(area.rect.yMin, area.rect.yMax), 0);

		if (area.excludePowerups == null || area.excludePowerups.Count == 0)
		{
			Instantiate(powerups[Random.Range(0, powerups.Count)].prefab, pos, Quaternion.identity);
			return;
		}

		// The exclusions are applied to a copy, so the settings' unlocked list is never changed.
		// The removal loop runs backwards so RemoveAt does not skip entries.
		List <PowerupDescription> list = new List<PowerupDescription>(powerups);

		for (int i = list.Count - 1; i >= 0; i--)
		{
			if (area.excludePowerups.Contains(list[i].prefab))
				list.RemoveAt(i);
		}

		// If every unlocked powerup is excluded, the area spawns nothing.
		if (list.Count == 0)
			return;

		Instantiate(list[Random.Range(0, list.Count)].prefab, pos, Quaternion.identity);
	}
}
