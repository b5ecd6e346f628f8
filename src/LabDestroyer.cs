/*
 * Blows up the lab when the level objective whose id is labObjective is completed: it shakes the
 * camera, spawns an explosion at the lab base for three seconds and plays a lowered explosion
 * sound.
 */
using UnityEngine;

public class LabDestroyer : MonoBehaviour
{
    public Target labBase;
	public GameObject explosion;
	public AudioClip explosionSound;
	
	public int labObjective;

    public void Start()
    {
        Events.instance.AddListener<LevelObjectiveEvent>(OnObjective);
    }

    public void OnDestroy()
    {
        if (Events.instance != null)
            Events.instance.RemoveListener<LevelObjectiveEvent>(OnObjective);
    }

    public void OnObjective(LevelObjectiveEvent e)
    {
        if (e.objective.id == labObjective)
        {
            // Unsubscribes first so the explosion happens once.
            Events.instance.RemoveListener<LevelObjectiveEvent>(OnObjective);

            MainCamera theCam = GameObject.Find ("Main Camera").GetComponent<MainCamera>();
            theCam.Shake (1f,3f);

            var clone = (GameObject) Instantiate(explosion, labBase.transform.position, Quaternion.identity);
            Destroy (clone, 3f);

            // Play can return null, in which case the tuning is skipped.
            var source = AudioController.instance.Play(explosionSound, labBase.transform.position, false, 1f);

            if (source != null)
            {
                source.minDistance = 10f;                  // Don't get quieter with distance... up to a point
                source.pitch = 0.8f;
                source.volume = 0.7f;
            }           
        }
    }
}
