/*
 * Shows a timed set of tutorial graphics once something enters a trigger. Awake adds a vertical
 * edge trigger at runtime, and Start hides every graphic. On the first entry the collider switches
 * off, and a scheduling coroutine activates each graphic after its delay. Each graphic then runs
 * its own coroutine to fade in, stay visible and deactivate.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TutorialTrigger : MonoBehaviour {

    [Serializable]
    public class TutorialGraphic
    {
        public Graphic graphic;
        public float delay;
        public float fadeTime = 0.3f;
        public float timeVisible = 3f;
    }

    public TutorialGraphic[] graphics;
    EdgeCollider2D trigger;

    float[] originalAlphas;

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(this.transform.position, 0.5f);
    }

	public void Awake ()
    {
        trigger = this.gameObject.AddComponent<EdgeCollider2D>();
        trigger.points = new Vector2[2] {new Vector2(0, -50), new Vector2(0, 50)};
        trigger.isTrigger = true;

	}
	
    public void Start()
    {
        originalAlphas = new float[graphics.Length];
        for (int i = 0; i < graphics.Length; i++)
        {
            originalAlphas[i] = graphics[i].graphic.color.a;
            graphics[i].graphic.gameObject.SetActive(false);
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        // Turning the collider off stops further entries, so the sequence plays only once.
        trigger.enabled = false;
        StartCoroutine(ShowGraphics());
    }

    IEnumerator ShowGraphics()
    {
        int numShown = 0;
        bool[] shown = new bool[graphics.Length];
        float startTime = Time.time;
        while (numShown < graphics.Length)
        {
            for (int i = 0; i < graphics.Length; i++)
            {
                // The comparison is strict, so even a zero delay shows on the frame after the
                // trigger rather than within it. With delays 0 and 2, the second graphic appears
                // about two seconds after the first.
                if (!shown[i] && Time.time > startTime+graphics[i].delay)
                {
                    shown[i] = true;
                    graphics[i].graphic.gameObject.SetActive(true);
                    StartCoroutine(ShowGraphic(graphics[i]));
                    numShown++;
                }
            }
            yield return null;
        }
    }

    IEnumerator ShowGraphic(TutorialGraphic g)
    {
        // fade in
        float t = 0;
        while (t < g.fadeTime)
        {
            Color c = g.graphic.color;
            // Alpha rises linearly from 0 to 1. With fadeTime 0.3, at t = 0.15 the alpha is 0.5.
            c.a = t/g.fadeTime;
            g.graphic.color = c;
            t += Time.deltaTime;
            yield return null;
        }
        Color full = g.graphic.color;
        // The last frame can leave alpha just below 1, so it is forced to full opacity.
        full.a = 1;
        g.graphic.color = full;
        yield return new WaitForSeconds(g.timeVisible);
        g.graphic.gameObject.SetActive(false);
    }
}
