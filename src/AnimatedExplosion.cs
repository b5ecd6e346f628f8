/*
 * Pooled explosion sprite: Awake picks one of the configured sprite sets at random and hides the
 * renderer. Each Recycle spawns a pooled particle effect if one is set, plays the animation for
 * one second and then returns both objects to the pool.
 */
using UnityEngine;
using System.Collections;

public class AnimatedExplosion : MonoBehaviour, IPoolable {

	public GameObject particleEffectPrefab;
    private GameObject rubble;
    private SpriteAnimator mSpriteAnim;

    public int[] spritePoolIndices;

    void Awake() {
        mSpriteAnim = GetComponent<SpriteAnimator>();
        if (mSpriteAnim == null) {
            throw new UnityException("AnimatedExplosion: SpriteAnimator component not found.");
        }

        // With int bounds Random.Range excludes the upper bound, so any entry can be picked;
        // spritePoolIndices must not be empty.
        int i = Random.Range(0, spritePoolIndices.Length);
        SpritePool.SetAnimatorSprites(ref mSpriteAnim, spritePoolIndices[i]);
        GetComponent<Renderer>().enabled = false;
    }

    public void Recycle() {
 		if (particleEffectPrefab != null) {

			rubble = ObjectPool.GetObject(particleEffectPrefab, transform.position, transform.rotation);
            Renderer r = rubble.GetComponent<Renderer>();
            // Rubble is drawn on the Terrain sorting layer at order 1.
            r.sortingLayerName = "Terrain";
			r.sortingOrder = 1;
		}
        StartCoroutine(Explode());
    }

    IEnumerator Explode() {
        GetComponent<Renderer>().enabled = true;
        mSpriteAnim.StartAnimation();
        yield return new WaitForSeconds(1.0f);
        mSpriteAnim.StopAnimation();

        GetComponent<Renderer>().enabled = false;

        if(rubble != null) {
        	ObjectPool.FreeObject(rubble);

        }
        ObjectPool.FreeObject(gameObject);
    }

}
