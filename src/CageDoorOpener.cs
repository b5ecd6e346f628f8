/*
 * Opens a cage when its linked trigger object raises a CageOpenEvent, as long as the cage's own
 * Target is still alive. Start finds the door children for the door type and may hang a rope from
 * the cage top to the trigger's CableAnchor. It then subscribes to cage-open and target-death
 * events. OpenDoor either slides the doors or turns a single door into a demolishable piece that
 * explodes, then tells the caged animal the way is clear. The cage's own death only removes the
 * rope anchor and, for a single sliding door, hides that door.
 */
using System.Collections;
using UnityEngine;

public class CageDoorOpener : MonoBehaviour
{
    public CageDoorType doorType = CageDoorType.DoubleDoorSlide;

    public GameObject triggeringObject;
    public GameObject cablePrefab;

    public int basePointValueChange = 100;

    /// <summary>
    /// Set as soon as opening starts, not when the door finishes moving.
    /// </summary>
    internal bool isOpen;

    private GameObject[] mChildren;
    private Target target;
    private GameObject cableStart;
    private CagedAnimal animal;

    public void Start()
    {
        animal = GetComponentInChildren<CagedAnimal>();
        switch (doorType)
        {
            case CageDoorType.DoubleDoorSlide:
                // Double doors are found as the children DoorL and DoorR; every other type except
                // None uses a single child named Door.
                mChildren = new GameObject[2];
                Transform tr = transform.Find("DoorL");
                mChildren[0] = tr.gameObject;
                tr = transform.Find("DoorR");
                mChildren[1] = tr.gameObject;
                break;
            default:
                mChildren = new GameObject[1];
                tr = transform.Find("Door");
                mChildren[0] = tr.gameObject;
                break;
            // None leaves mChildren null; the door code for None never touches it.
            case CageDoorType.None:
                break;
        }

        target = gameObject.GetComponent<Target>();

        if (cablePrefab != null && triggeringObject != null)
        {
            Transform triggerAnchor = triggeringObject.transform.Find("CableAnchor");
            if (triggerAnchor != null)
            {
                cableStart = new GameObject("Anchor");
                Bounds b = GetComponent<Renderer>().bounds;
                cableStart.transform.position = b.center + new Vector3(0.0f, b.extents.y, 0.0f); // anchor is at top center of the cage
                cableStart.transform.parent = transform;

                Rigidbody2D rb2D = cableStart.AddComponent<Rigidbody2D>();
                // Kinematic bodies pin both rope ends, one at the cage and one at the trigger.
                rb2D.isKinematic = true;
                GameObject newCable = Instantiate(cablePrefab);
                Rope r = newCable.GetComponent<Rope>();
                r.startAnchor = rb2D;

                Rigidbody2D rb2dEnd = triggerAnchor.GetComponent<Rigidbody2D>();
                // The trigger anchor's existing body is reused if it has one; otherwise a
                // kinematic one is added.
                if (rb2dEnd == null)
                {
                    rb2dEnd = triggerAnchor.gameObject.AddComponent<Rigidbody2D>();
                    rb2dEnd.isKinematic = true;
                }
                r.endAnchor = rb2dEnd;
            }
        }

        Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
        Events.instance.AddListener<CageOpenEvent>(OnCageOpen);
    }

    private void OnTargetDead(TargetDeadEvent e)
    {
        // Only this cage's own death matters.
        if (e.target.gameObject == gameObject)
        {
            // The cage's own death ends the listening, with or without a rope; the rope anchor is
            // removed once.
            Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
            if (cableStart != null)
            {
                Destroy(cableStart);
                cableStart = null;

                switch (doorType)
                {
                    case CageDoorType.SingleDoorSlideLeft:
                    case CageDoorType.SingleDoorSlideRight:
                    case CageDoorType.SingleDoorSlideDown:
                    case CageDoorType.SingleDoorSlideUp:
                        // Only single sliding doors are hidden here; double and exploding doors
                        // keep their renderers.
                        mChildren[0].GetComponent<Renderer>().enabled = false;
                        break;
                    default:
                        break;
                }
            }
        }
    }

    private void OnCageOpen(CageOpenEvent e)
    {
        // A dead cage ignores the event, and each cage reacts only to its own triggeringObject.
        if (target.IsDead == false && e.cageController == triggeringObject)
        {
            StartCoroutine(OpenDoor());
            isOpen = true;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        if (triggeringObject != null)
        {
            Gizmos.DrawLine(transform.position, triggeringObject.transform.position); //from opener to cage
        }
    }

    IEnumerator OpenDoor()
    {
        float elapsed = 0.0f;
        if (target != null)
        {
            // An opened cage is then worth basePointValueChange points, 100 by default.
            target.basePointValue = basePointValueChange;
        }

        switch (doorType)
        {
            default:
                // Any door type without a case here throws when the cage opens.
                throw new UnityException("Unimplemented CageType: " + doorType);
            case CageDoorType.None:
                break;
            case CageDoorType.DoubleDoorSlide:
                float mDoorMaxX = 0.2f;
                Transform doorLeft = mChildren[0].transform;
                Transform doorRight = mChildren[1].transform;

                while (mDoorMaxX > 0)
                {
                    elapsed += Time.deltaTime;
                    // elapsed grows every frame, so the doors accelerate; the loop ends once the
                    // summed elapsed/1.2 passes 0.2.
                    mDoorMaxX -= elapsed / 1.2f;
                    // Each frame the doors move apart by the total elapsed time rather than
                    // deltaTime, so the steps grow frame by frame.
                    doorLeft.position = new Vector3(doorLeft.position.x - elapsed, doorLeft.position.y, doorLeft.position.z);
                    doorRight.position = new Vector3(doorRight.position.x + elapsed, doorRight.position.y, doorRight.position.z);
                    yield return null;
                }

                if (animal != null)
                {
                    animal.CageFullyOpened();
                }
                
                break;

            case CageDoorType.SingleDoorSlideLeft:
            case CageDoorType.SingleDoorSlideRight:
            case CageDoorType.SingleDoorSlideDown:
            case CageDoorType.SingleDoorSlideUp:
                float mDoorMaxY = 0.0f;
                Transform front = mChildren[0].transform;

                while (mDoorMaxY < 1.75f)
                {
                    elapsed += Time.deltaTime;
                    // Example at a steady 60 frames per second: elapsed grows by about 0.0167 each
                    // frame, and mDoorMaxY by elapsed/1.2. The sum passes 1.75 on the 16th frame.
                    mDoorMaxY += elapsed / 1.2f;
                    switch (doorType)
                    {
                        case CageDoorType.SingleDoorSlideLeft:
                            // Multiplying by the cage's localScale scales the slide with the cage
                            // and flips its direction when the cage is mirrored.
                            front.position = new Vector3(front.position.x - transform.localScale.x * elapsed, front.position.y, front.position.z);
                            break;
                        case CageDoorType.SingleDoorSlideRight:
                            front.position = new Vector3(front.position.x + transform.localScale.x * elapsed, front.position.y, front.position.z);
                            break;
                        case CageDoorType.SingleDoorSlideUp:
                            front.position = new Vector3(front.position.x, front.position.y + transform.localScale.y * elapsed, front.position.z);

                            break;
                        case CageDoorType.SingleDoorSlideDown:
                            front.position = new Vector3(front.position.x, front.position.y - transform.localScale.y * elapsed, front.position.z);
                            break;
                        default:
                            break;
                    }
                    yield return null;
                }

                if (animal != null)
                {
                    animal.CageFullyOpened();
                }
                break;

            case CageDoorType.SingleDoorExplode:
            case CageDoorType.SingleDoorThrowAndBlow:

                Transform doorTransform = mChildren[0].transform;
                GameObject door = doorTransform.gameObject;
                Rigidbody2D riggy = null;

                // Detached so the door no longer moves with the cage.
                doorTransform.parent = null;

                if (doorType == CageDoorType.SingleDoorThrowAndBlow)
                {
                    riggy = door.AddComponent<Rigidbody2D>();
                }
                BoxCollider2D bc2d = door.AddComponent<BoxCollider2D>();
                // The collider is sized from the door's scale; BuildingDestroyer casts its
                // collider to BoxCollider2D to split the door.
                bc2d.size = new Vector2(3.0f * doorTransform.localScale.x, 3.4f * doorTransform.localScale.y);

                BuildingDestroyer bd = door.AddComponent<BuildingDestroyer>();
                // A null effect makes Explode use the pooled "BuildingExplosionDebris" effect.
                bd.debrisParticleEffect = null;

                Damage dam = new Damage();
                dam.type = DamageType.Bomb;
                Vector3 damPos = doorTransform.position;
                // The blast point is 2 units left of and 3 units below the door, which sets where
                // its pieces are pushed from.
                damPos.x -= 2.0f;
                damPos.y -= 3.0f;
                dam.position = dam.startPosition = damPos;
                dam.strength = 100;
                dam.dropTime = dam.dropSpeed = 0.0f;
                // Called directly so the pieces exist before Explode below; if Start runs again,
                // the non-null pieces list prevents a rebuild.
                bd.Start();

                if (doorType == CageDoorType.SingleDoorThrowAndBlow)
                {
                    // Throws the door up and to the left with random spin, then waits 0.8 to 1.2
                    // seconds before it blows.
                    riggy.AddForce(new Vector2(Random.Range(-10.0f, -3.0f), 4.0f), ForceMode2D.Impulse);
                    riggy.AddTorque(Random.Range(-10.0f, 10.0f), ForceMode2D.Impulse);

                    yield return new WaitForSeconds(Random.Range(0.8f, 1.2f));
                }
                else
                {
                    yield return null;
                }

                if (animal != null)
                {
                    animal.CageFullyOpened();
                }
                bd.Explode(dam);
                // The door's pieces sit under BuildingPieceManager, so they outlive this object.
                Destroy(door);
                break;
        }
    }
}
