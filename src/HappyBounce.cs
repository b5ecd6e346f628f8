/*
 * Runs a freed animal across the ground: caged animals wait for the opening event from their own
 * cage trigger, and uncaged ones start running in Start. While running, the animal moves left each
 * frame under scaled gravity, snaps onto the terrain found by a downward raycast and jumps at
 * random while grounded. It is destroyed once it is a quarter screen width past the left edge,
 * unless wrap sends it back to its start. If its cage is destroyed before it is freed, the animal
 * is destroyed too.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HappyBounce : MonoBehaviour 
{
	public float speed;

	public bool wrap;           // move to the opposite side of the screen?

	GameObject cage;
    GameObject cageTrigger;                 // The object that controls the cage opening
	float vy;
	ParticleSystem heart;
    float jumpVelocity = 0.4f;
    bool freedom;

	public void Start()
	{
        freedom = false;
		// The parent is taken as the cage; its CageDoorOpener supplies the object whose opening
		// event frees this animal.
		if (transform.parent != null)
		{
			cage = transform.parent.gameObject;             // Link up - assume that there's a parent with a cage to open
            cageTrigger = cage.GetComponent<CageDoorOpener>().triggeringObject;

            Events.instance.AddListener<CageOpenEvent>(OnCageOpen);
            Events.instance.AddListener<TargetDeadEvent>(OnCageDestroy);
		}
	
		// The first child holds the heart particle effect, which is switched on when running
		// starts.
		heart = transform.GetChild(0).GetComponent<ParticleSystem>();
        heart.GetComponent<Renderer>().sortingLayerName = "ForegroundTerrain";

        if (cage == null)
        {
            freedom = true;

            // Run free
            StartCoroutine(RunAway());
        }
    }

    void OnCageDestroy(TargetDeadEvent e)
    {
        // If the cage is destroyed before the animal... destroy it!
        if (!freedom && (e.target.gameObject == cage))
        {
            // Reached only for this animal's own cage before it was freed; the listeners are
            // removed before the object goes.
            Events.instance.RemoveListener<TargetDeadEvent>(OnCageDestroy);
            Events.instance.RemoveListener<CageOpenEvent>(OnCageOpen);
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        // Guarded because the event hub may already be gone when the scene unloads.
        if (Events.instance != null)
        {
            Events.instance.RemoveListener<TargetDeadEvent>(OnCageDestroy);
            Events.instance.RemoveListener<CageOpenEvent>(OnCageOpen);
        }
    }

	void OnCageOpen(CageOpenEvent e)
	{
        if (e.cageController == cageTrigger) 
		{
            Events.instance.Raise(new AnimalFreeEvent{ animal = gameObject});
            freedom = true;

			// Run free
			StartCoroutine(RunAway());
		}
	}

    // Raycast down to find what we're walking on...
    bool FindTerrain(out float terrainY)
    {
        terrainY = -100f;

        // Casts from the top of the renderer bounds, 10 units down, on the Terrain layer only.
        RaycastHit2D raycast = Physics2D.Raycast(GetComponent<Renderer>().bounds.center + (Vector3.up * GetComponent<Renderer>().bounds.extents.y), -Vector2.up, 10f, LayerMask.GetMask("Terrain"));

        if (raycast.collider != null)
        {
            // The centre is placed 0.6 of the half height above the hit point; a half height of
            // 0.5 puts it 0.3 above the surface.
            terrainY = raycast.point.y + GetComponent<Renderer>().bounds.extents.y * 0.6f;

            return true;
        }

        return false;
    }

	IEnumerator RunAway()
	{
		var originalPosition = transform.position;
		GetComponent<Renderer>().sortingLayerName = "Foreground";
		GetComponent<Animator>().enabled = true;
		heart.gameObject.SetActive(true);
        bool onGround = false;

		// Keeps running while wrapping, or until the animal is more than a quarter screen width
		// left of the screen.
		while (wrap || (Camera.main.WorldToScreenPoint(transform.position).x > -Screen.width / 4))
		{
            float terrainY;

            // With no terrain below, the animal neither moves nor falls that frame.
            if (FindTerrain(out terrainY))
            {
                var nextPosition = transform.position;

                nextPosition.x -= speed * Time.deltaTime;

                // Fall or jump...
                vy += Physics2D.gravity.y * Time.deltaTime * 0.2f;
                // Gravity is scaled to a fifth and vy is a per-frame offset; a drop below the
                // terrain snaps back onto the surface.
                nextPosition.y += vy;

                if (nextPosition.y < terrainY)
                {
                    nextPosition.y = terrainY;
                    onGround = true;
                }

                transform.position = nextPosition;

                // Change direction...
                if (onGround && Random.value < 0.05f)
                {
                    // Each grounded frame has a 5 percent chance to start a jump.
                    vy = jumpVelocity;
                    onGround = false;
                }
            }

			if (wrap)
			{
                if (Camera.main.WorldToScreenPoint(transform.position).x < -Screen.width / 4)
				{
					transform.position = originalPosition;
				}
			}

			yield return null;
		}
			
		Destroy(gameObject);
    }
}
