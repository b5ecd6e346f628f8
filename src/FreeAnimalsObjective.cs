/*
 * Completes once the freed share of the listed animals reaches requiredPercentage. Each animal
 * counts once because it is removed from a working copy of the array, and unlisted or already
 * freed animals are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeAnimalsObjective : LevelObjective {
	public float requiredPercentage;
	public GameObject[] animals;
	private List<GameObject> animalList;

	public void Start() {
		Events.instance.AddListener<AnimalFreeEvent>(OnAnimalFree);

		animalList = new List<GameObject>(animals);
	}

	public void OnDestroy() {
		if (Events.instance != null)
			Events.instance.RemoveListener<AnimalFreeEvent>(OnAnimalFree);
	}

	public void OnAnimalFree(AnimalFreeEvent e) {
		if (!animalList.Contains(e.animal)) {
			return;
		}

		animalList.Remove(e.animal);

		// For example, 2 of 5 animals freed gives 40%.
		if ((animals.Length - animalList.Count) * 100f / animals.Length >= requiredPercentage) {
			ObjectiveComplete();
			Events.instance.RemoveListener<AnimalFreeEvent>(OnAnimalFree);
		}
	}
}
