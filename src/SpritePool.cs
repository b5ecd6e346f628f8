/*
 * Keeps sprite lists set in the inspector on one scene object and gives a SpriteAnimator one of
 * them by index, finding that object on first use.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpritePool : MonoBehaviour
{
    [System.Serializable]
    public class SpriteList {
        public List<Sprite> list = new List<Sprite>();
    }

    private static SpritePool mInstance;
    public SpriteList[] spriteLists;
    private int mSpriteListsSize;

    public static SpritePool Instance {
        get {
            // The scene is searched only while nothing is cached, so it returns null if no
            // SpritePool exists.
            if (mInstance == null) {
                mInstance = FindObjectOfType(typeof(SpritePool)) as SpritePool;
            }
            return mInstance;
        }
    }

    void Awake()
    {
        // A null array counts as zero lists, so Start warns instead of throwing.
        mSpriteListsSize = spriteLists != null ? spriteLists.Length : 0;
    }

    // Use this for initialization
    void Start()
    {
        if(spriteLists == null || mSpriteListsSize == 0) {
            Debug.LogWarning("SpritePool: no Sprite Lists!");
        }
    }

    public static void SetAnimatorSprites(ref SpriteAnimator s, int poolIndex) {
        // A poolIndex outside spriteLists throws.
        s.sprites = Instance.spriteLists[poolIndex].list;
    }
}
