/*
 * Samples the level's ground once at load into two height profiles, one world unit apart, from
 * fromX to toX, and answers height queries by interpolating between neighbouring samples. Raycasts
 * on the configured ground layers give a top-surface profile by casting down and a bottom-surface
 * profile by casting up. The scene's instance is found lazily through Instance.
 */
using UnityEngine;
using System.Collections.Generic;


public class GroundSensor : MonoBehaviour
{
    static GroundSensor mInstance;

    public string[] groundLayers = { "Terrain", "Platform" };

    LayerMask groundLayerMask;
    List<Vector2> groundMaxPoints;       // Points where the ground starts
    List<Vector2> groundMinPoints;       // Points where the ground starts
    int mListSize;              // Size of the list/extent of the level

    int mLastIndexQuery;

    public float fromX = -50f;  // Where to start scanning from... Probably before the start of the level
    public float toX = 800;     // Where to stop scanning... Probably after the end

    bool mInit;

    // Access the singleton
    public static GroundSensor Instance
    {
        get
        {
            // Found by a scene search on first access, then cached.
            if (mInstance == null)
            {
                mInstance = (GroundSensor) FindObjectOfType(typeof(GroundSensor));
            }
            return mInstance;
        }
    }

    public List<Vector2> points
    {
        get { return groundMaxPoints; }
    }

    void Awake()
    {
        mLastIndexQuery = 0;

        // One sample per unit, including both ends; the defaults give 1 + 850 = 851 samples.
        mListSize = 1 + (int) (toX - fromX);        // Provides a point 1 unit
        groundMinPoints = new List<Vector2>(mListSize);
        groundMaxPoints = new List<Vector2>(mListSize);

        groundLayerMask = LayerMask.GetMask(groundLayers);

        mInit = false;
        CalcPoints();
    }

    // Only used for debug - draw the array
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        for (int i = 1; i < mListSize; i++)
        {
            Gizmos.DrawLine(groundMaxPoints[i - 1], groundMaxPoints[i]);
            Gizmos.DrawLine(groundMinPoints[i - 1], groundMinPoints[i]);
        }
    }

    public void CalcPoints()
    { 
        int i = 0;
        Vector2 rcFrom = new Vector2(fromX, 100);        
        while (i < mListSize)
        {            
            RaycastHit2D hit;

            // Scanning down
            hit = Physics2D.Raycast(rcFrom, -Vector2.up, float.PositiveInfinity, groundLayerMask);
            // Casting down from y 100 hits the highest ground surface at this x; a miss records y
            // -10.
            if (hit.collider != null)
            {
                groundMaxPoints.Add(new Vector2(rcFrom.x, hit.point.y));
            } else
            {
                groundMaxPoints.Add(new Vector2(rcFrom.x, -10));
            }

            // Scanning up
            hit = Physics2D.Raycast(new Vector2(rcFrom.x, -100), Vector2.up, float.PositiveInfinity, groundLayerMask);
            // Casting up from y -100 hits the lowest ground surface; a miss also records -10.
            if (hit.collider != null)
            {
                groundMinPoints.Add(new Vector2(rcFrom.x, hit.point.y));
            } else
            {
                groundMinPoints.Add(new Vector2(rcFrom.x, -10));
            }
            
            i++;
            rcFrom.x++;
        }
        mInit = true;
    }

    public float GetY(float x)
    {
        // Until CalcPoints has finished, every query returns -10.
        if (!mInit)
            return -10;

        // Sample i sits at x = fromX + i, so the right-hand neighbour's index is 1 + (x - fromX),
        // clamped so both neighbours stay in the list, and the fractional part of x weights
        // between them. Example with fromX -50: x 3.25 gives index 54, samples at x 3 and 4, and a
        // weight of 0.25.
        mLastIndexQuery = Mathf.Clamp(1 + ((int) (x - fromX)), 1, mListSize - 1);
        return Vector2.Lerp(groundMaxPoints[mLastIndexQuery - 1], groundMaxPoints[mLastIndexQuery], x - Mathf.Floor(x)).y;
    }

    public float GetMinY(float x)
    {
        if (!mInit)
            return -10;

        // Same lookup as GetY, on the bottom-surface profile.
        mLastIndexQuery = Mathf.Clamp(1 + ((int) (x - fromX)), 1, mListSize - 1);
        return Vector2.Lerp(groundMinPoints[mLastIndexQuery - 1], groundMinPoints[mLastIndexQuery], x - Mathf.Floor(x)).y;
    }
}
