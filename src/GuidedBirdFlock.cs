/*
 * Spawns numBirds copies of the bird prefab at the flock's position as its children, giving each
 * the flock's area as its range.
 */
using UnityEngine;

public class GuidedBirdFlock : MonoBehaviour
{
    System.Collections.Generic.List<FlockedBird> birds;
    public GameObject birdPrefab;
    public int numBirds = 15;
    public float area = 2.0f;


    public void Awake()
    {
        birds = new System.Collections.Generic.List<FlockedBird>(numBirds);

        // Generate birds
        for (int i = 0; i < numBirds; i++)
        {
            var clone = (GameObject) Instantiate(birdPrefab, transform.position, Quaternion.identity);

            // The prefab must carry FlockedBird; index i is the clone just added.
            birds.Add(clone.GetComponent<FlockedBird>());
            birds[i].transform.SetParent(transform);
            birds[i].range = area;
        }

    }


}
