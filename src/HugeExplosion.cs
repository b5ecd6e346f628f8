/*
 * Plays a large explosion: pooled rubble particles at its position plus a shockwave distortion
 * drawn through the parallax layer's material. Over shockDuration the ring grows outward while
 * strength and width fade, then the material is removed, the rubble returned to the pool and the
 * object destroyed.
 */
using UnityEngine;
using System;
using System.Collections;

public class HugeExplosion : MonoBehaviour
{
	public GameObject particleEffectPrefab;
    public Material shockwaveMaterial;

    public float shockDuration = 1.2f;      // total shockwave time

    public float shockDistance = 10f;
    public float shockStrength = 0.01f;
    public float shockWidth = 1.0f;


	GameObject rubble;
	ParallaxLayer parallax;
	
	// Use this for initialization
	public void Start () 
	{
		rubble = ObjectPool.GetObject (particleEffectPrefab, transform.position, transform.rotation);
		rubble.GetComponent<Renderer>().sortingLayerName = "Terrain";
		rubble.GetComponent<Renderer>().sortingOrder = 1;

		parallax = FindObjectOfType<ParallaxLayer>();

		StartCoroutine(Explode());
    }

    IEnumerator Explode()
    {
		// Initial effect
        parallax.SetMaterial(shockwaveMaterial);

        Camera bgCamera = Camera.main.transform.Find("BackgroundCamera").GetComponent<Camera>();

        var shockTime = 0.0f;   // reset time and run our shockwave effect
        while (shockTime < shockDuration)
        {
            // Convert our position RELATIVE TO THE BACKGROUND CAMERA
            Vector3 shockCenter = Camera.main.WorldToScreenPoint(transform.position);
            // The shader works in background-camera space, so the world position goes through
            // main-camera screen space into the background camera's world.
            shockCenter = bgCamera.ScreenToWorldPoint(shockCenter);
            shockwaveMaterial.SetVector("_Center", new Vector4(shockCenter.x, shockCenter.y, 1, 1));       // explosion position

            // Example with defaults: at 0.6 seconds of a 1.2 second shock, distance is 5, strength
            // 0.005 and width 0.5.
            var lerp = shockTime / shockDuration;
            shockwaveMaterial.SetFloat("_Distance", Mathf.Lerp(0f, shockDistance, lerp));
            shockwaveMaterial.SetFloat("_Strength", Mathf.Lerp(shockStrength, 0f, lerp));
            shockwaveMaterial.SetFloat("_Width", Mathf.Lerp(shockWidth, 0f, lerp));
            shockTime += Time.deltaTime;    //increase our time

            yield return null;
        }

        shockwaveMaterial.SetFloat("_Width", 0);
        parallax.SetMaterial(null);

        ObjectPool.FreeObject(rubble);
        Destroy(gameObject);
	}
}
