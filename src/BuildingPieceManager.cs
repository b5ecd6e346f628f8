/*
 * Runs the aftermath of a building explosion on the pieces that BuildingDestroyer hands over. A
 * top-down sweep frees the pieces that are still kinematic. In parallel, the shared rubble
 * material fades to transparent, and then every piece goes back to the pool and the manager
 * destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingPieceManager : MonoBehaviour
{
    public Material rubbleMaterial;
    public List<BuildingPiece> pieces;

    public float collapseStartY;
    /// <summary>
    /// Set by BuildingDestroyer before StartCollapse; collapseStartY is not read here.
    /// </summary>
    public float collapseEndY;

    public float fadeWait = 1.5f;
    public float fadeDuration = 2.0f;

    public void StartCollapse()
    {
        if (pieces != null)
        {
            StartCoroutine(FadeRubble());
            StartCoroutine(CollapseBuilding());
        }
    }

	IEnumerator FadeRubble()
    {
        yield return new WaitForSeconds(fadeWait);

        // Fading the shared material fades every piece together.
        Color startColor = rubbleMaterial.GetColor("_Color");
        Color endColor = startColor;
        endColor.a = 0.0f;

        float start = Time.time;

        while (Time.time - start < fadeDuration)
        {
            rubbleMaterial.SetColor("_Color", Color.Lerp(startColor, endColor, (Time.time - start) / fadeDuration));
            yield return null;
        }

        for (int i = 0; i < pieces.Count; i++)
        {
            ObjectPool.FreeObject(pieces[i].rubble);
        }
        Destroy(gameObject);
    }

    IEnumerator CollapseBuilding()
    {
        List<BuildingPiece> standingPieces = new List<BuildingPiece>();

        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].rubble.GetComponent<Rigidbody2D>().isKinematic)
            {
                standingPieces.Add(pieces[i]);
            }
        }

        if (standingPieces.Count == 0)
        {
            yield break;
        }
        // Highest first, so the sweep below frees each piece as it passes it.
        standingPieces.Sort(delegate(BuildingPiece r1, BuildingPiece r2) { return r2.center.y.CompareTo(r1.center.y); });

        BuildingPiece topPiece = standingPieces[0];
        float topPoint = topPiece.center.y;

        float duration = 0.75f;
        // The sweep line's speed, chosen so it goes from the top piece to collapseEndY in 0.75
        // seconds. Example: a top of 10 and an end of 1 give 12 units per second.
        float step = (topPoint - collapseEndY) / duration;

        float currentY = topPoint;

        while (currentY > collapseEndY && standingPieces.Count > 0)
        {
            while (standingPieces.Count > 0 && standingPieces[0].center.y > currentY)
            {
                Rigidbody2D rb = standingPieces[0].rubble.GetComponent<Rigidbody2D>();
                rb.isKinematic = false;

                // Random spin between -200 and 200.
                rb.AddTorque(-200.0f + (Random.value * 400.0f));

                standingPieces.RemoveAt(0);
            }

            currentY -= step * Time.deltaTime;
            yield return null;
        }
    }
}

