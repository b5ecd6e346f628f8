/*
 * Plays a pooled explosion sprite and flashes a light on a shared material. Explode moves the
 * material's centre to the explosion and fades its intensity from lightMaxIntensity to zero over
 * about one second. The sprite then stops and both pooled objects are freed.
 */
using UnityEngine;
using System.Collections;

public class AnimatedExplosionLight : MonoBehaviour, IPoolable {

	public GameObject particleEffectPrefab;
	private GameObject rubble;
	public Material stormyMaterial;

    private SpriteAnimator mSpriteAnim;
    
    public int[] spritePoolIndices;
	public float lightMaxIntensity = 40.0f;
	public static int locationID;
	public static int intensityID;

	void Awake() {
		locationID = Shader.PropertyToID ("_Center");
		intensityID = Shader.PropertyToID ("_Intensity");

		stormyMaterial.SetFloat(intensityID, 0.0f);
		// Awake leaves the material dark, with its centre parked at x -60.
		stormyMaterial.SetVector(locationID, new Vector4(-60,0,1,1));

        mSpriteAnim = GetComponent<SpriteAnimator>();
        if (mSpriteAnim == null) {
            throw new UnityException("AnimatedExplosion: SpriteAnimator component not found.");
        }

        int i = Random.Range(0, spritePoolIndices.Length);
        SpritePool.SetAnimatorSprites(ref mSpriteAnim, spritePoolIndices[i]);
        GetComponent<Renderer>().enabled = false;
    }

    public void Recycle() {
		rubble = ObjectPool.GetObject(particleEffectPrefab, transform.position, transform.rotation);
		Renderer r = rubble.GetComponent<Renderer>();
		r.sortingLayerName = "Terrain";
		r.sortingOrder = 1;
		StartCoroutine(Explode());
    }

    IEnumerator Explode() {
		float t;
		t = 1;
		GetComponent<Renderer>().enabled = true;
		mSpriteAnim.StartAnimation();
		
		if (stormyMaterial!=null){
			stormyMaterial.SetVector(locationID, new Vector4(transform.position.x,transform.position.y,1,1));
			while (t > 0) {
				t -= Time.deltaTime;
				// t falls from 1 by frame time, so with the default 40 the intensity is 20 after
				// half a second.
				stormyMaterial.SetFloat(intensityID, lightMaxIntensity*t);
				yield return null;
			}
			// The last step usually leaves t slightly below zero, which would set a negative
			// intensity, so it is reset to exactly zero.
			stormyMaterial.SetFloat(intensityID, 0.0f);
		}
		
        mSpriteAnim.StopAnimation();
        yield return null;

        GetComponent<Renderer>().enabled = false;
		ObjectPool.FreeObject(rubble);

        ObjectPool.FreeObject(gameObject);
    }
}
