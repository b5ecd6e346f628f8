/*
 * Spawns a group of animals around its own position and holds the settings they share. Each
 * spawned MoshpitAnimal gets a reference back to this component and reads its damage, speed
 * spread, terrain offset, dust prefab and sound from it, plus its own RubberBand set up from the
 * settings here.
 */
using UnityEngine;

public class MonkeyMoshpit : MonoBehaviour
{
    public GameObject[] animalPrefabs;
    public int numberOfAnimals;
    [Range(1, 15)]
    public int damagePerHit;
    public float terrainOffset;
    [Range(0, 0.5f)]
    public float speedRange;
    [Range(0, 0.25f)]
    public float speedChangeFrequency;
    public GameObject dustCloudPrefab;

    private Animal[] animals;

    // sounds
    public AudioClip headButtSound;

    [Header("RubberBand settings:")]
    public RubberBandType rubberBand;
    public float minimumSpeed = 1;
    public float maximumSpeed = 12;

    private struct Animal
    {
        public GameObject obj;
        public MoshpitAnimal animal;
    }
    public void Start()
    {
        animals = new Animal[numberOfAnimals];

        for (int i = 0; i < numberOfAnimals; i++)
        {
            // animalPrefabs must not be empty when numberOfAnimals is above zero, because the
            // index is drawn from its length.
            animals[i].obj = Instantiate(animalPrefabs[Random.Range(0, animalPrefabs.Length)]);
            animals[i].animal = animals[i].obj.GetComponent<MoshpitAnimal>();
            // Set right after Instantiate, which has already run the animal's Awake but not its
            // Start, where controller is first read.
            animals[i].animal.controller = this;
            animals[i].animal.transform.position = transform.position + new Vector3(Random.Range(-2f, 2f), 0, 0);

            animals[i].animal.RB = new RubberBand(animals[i].animal.transform);
            animals[i].animal.RB.rubberBand = rubberBand;
            animals[i].animal.RB.minimumSpeed = minimumSpeed;
            animals[i].animal.RB.maximumSpeed = maximumSpeed;
        }
    }
}
