/*
 * Keeps a fixed pool of 15 line sprites that suggest speed. Start creates them inactive in a
 * queue. Update moves active lines against the zeppelin's x velocity, returns expired lines to the
 * queue, and takes a new one when the timer has passed and a line is free. Spawn spacing shrinks
 * as the zeppelin speeds up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class SpeedLineController : MonoBehaviour
{
    private class SpeedLine
    {
        public GameObject line;
        public float timeToLive;
        public bool fading;
    }
    
    private const int numberOfLines = 15;
	public GameObject linePrefab;
	
	private Zeppelin zeppelin;

    private Queue<SpeedLine> lineQueue;
    private List<SpeedLine> activeLines;


	private float nextLineTime;
	
	public void Start () 
	{
		zeppelin = GameController.instance.zeppelin;
        // Without a zeppelin no pool is built, and Update does nothing.
        if (zeppelin == null)
		{
			return;
		}

        lineQueue = new Queue<SpeedLine>(numberOfLines);
        for (int i = 0; i < numberOfLines; ++i)
        {
            SpeedLine line = new SpeedLine();
            line.line = Instantiate(linePrefab);
            line.line.SetActive(false);
            lineQueue.Enqueue(line);
        }

        activeLines = new List<SpeedLine>(numberOfLines);
        nextLineTime = Time.time + 0.1f;
	}
 	
	public void Update ()
	{
		if(zeppelin == null)
		{
			return;
		}
		
		UpdateActiveLines();
		// Active plus queued lines always total 15, so this count check keeps Dequeue from running
		// on an empty queue.
		if (Time.time > nextLineTime && activeLines.Count < numberOfLines)
		{
			StartNewLine();
		}
	}

    private float SpeedFactor()
    {
        // InverseLerp clamps the factor to 0–1.
        return Mathf.InverseLerp(zeppelin.minSpeed, zeppelin.maxSpeed, zeppelin.Velocity.x);
    }

    private void UpdateActiveLines()
    {
        // Iterating backwards keeps RemoveAt from skipping the next line.
        for (int i = activeLines.Count - 1; i >= 0; --i)
        {
            SpeedLine line = activeLines[i];
            // Lines move at four times the zeppelin's x speed, in the opposite direction.
            line.line.transform.Translate(new Vector3(-zeppelin.Velocity.x * 4.0f * Time.deltaTime, 0, 0));
            line.timeToLive -= Time.deltaTime;
            if (line.timeToLive < 0)
            {
                line.line.SetActive(false);
                activeLines.RemoveAt(i);
                lineQueue.Enqueue(line);
            }
            else if (!line.fading && line.timeToLive < 0.2f)
            {
                line.fading = true;
                line.line.GetComponent<SpriteRenderer>().DOFade(0, 0.2f);
            }
        }
    }

    private void StartNewLine()
    {
        SpeedLine line = lineQueue.Dequeue();
        line.line.SetActive(true);

        line.timeToLive = Random.Range(0.5f, 0.8f);
        line.fading = false;

        Transform lt = line.line.transform;
        SpriteRenderer r = lt.GetComponent<SpriteRenderer>();

        // Alpha is reset because the last life faded the line out; it then fades in over 0.2 s.
        r.color = new Color(1,1,1,0);
        r.DOFade(1, 0.2f);

        // The integer overload gives whole lengths from 10 to 24.
        float length = Random.Range(10, 25);
        lt.localScale = new Vector3(length, 1, 1);

        float terrainHeight = GroundSensor.Instance.GetY(zeppelin.transform.position.x + 10);
        // The line is placed 0–59 units ahead of the zeppelin and 5–29 above the ground sampled 10
        // units ahead.
        lt.position = new Vector3(zeppelin.transform.position.x + Random.Range(0, 60), terrainHeight + Random.Range(5, 30), 0);

        activeLines.Add(line);

        // At factor 0, t is 0.55 and dt 0.25, so the next line comes in 0.3–0.8 s; at factor 1, t
        // is 0.05 and dt 0.05, giving 0–0.1 s.
        float offset = 0.5f - SpeedFactor();
        float t = 0.3f + offset * 0.5f;
        float dt = 0.25f - SpeedFactor() * 0.2f;

        nextLineTime = Time.time + Random.Range(t - dt, t + dt);
    }


    public void WarpLines(Vector2 offset)
	{
		for (int i = 0; i < activeLines.Count; ++i)
		{
			activeLines[i].line.transform.Translate(offset);
		}
	}

}
