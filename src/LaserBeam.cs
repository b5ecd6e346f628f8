using UnityEngine;
using System.Collections;

public class LaserBeam : MonoBehaviour
{
    public float pulseSpeed;
    public float pulseIntensity;

    bool laserPulsing;
    SpriteRenderer myRenderer;

    public LaserBeam()
    {
    }

    // Extend the beam from the start position to wherever it hits..
    public void PointAt(Vector3 end)
    {
        var t = transform;
        Vector2 dir = t.position - end;
        t.localScale = new Vector3(dir.magnitude, t.localScale.y, t.localScale.z);

        // Vector3.Angle is unsigned (0..180), so an end below the start turns the other way.
        float angle = Vector3.Angle(-Vector3.right, dir);
        if (end.y < t.position.y) angle = -angle;
        t.eulerAngles = new Vector3(0f, 0f, angle);    // rotate to point in the right direction
    }


    IEnumerator Pulse()
    {
        while (laserPulsing)
        {
            var intensity = Mathf.PerlinNoise(0, (Time.time * pulseSpeed)) * pulseIntensity;
            var tempColor = myRenderer.color;
            // Alpha stays at 1 at full noise and drops by six times the intensity below that.
            // Example: with an intensity of 0.1 and noise of 0.5, alpha is 1 - 0.6 + 0.3 = 0.7.
            myRenderer.color = new Color(tempColor.r, tempColor.g, tempColor.b, (1 - (pulseIntensity * 6) + intensity * 6));
            // Writes to the shared material, which every renderer using it will show.
            myRenderer.sharedMaterial.SetFloat("_Quality", intensity);
            yield return null;
        }
    }

    void OnDisable()
    {
        // Stopping the flag ends the pulse loop; OnEnable starts a new one.
        laserPulsing = false;
    }

    void OnEnable()
    {
        laserPulsing = true;
        if (myRenderer == null)
        {
            myRenderer = (SpriteRenderer) GetComponent<Renderer>();     // Initial instance
            myRenderer.sharedMaterial.SetFloat("_Size", 1);
        }
        StartCoroutine(Pulse());
    }
}
