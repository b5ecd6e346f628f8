/*
 * Grows a UI arrow's height each time it is enabled. The target height is read once from the
 * RectTransform. When animated is set, a coroutine then lerps the height from 85 up to that target
 * over animationTime seconds, and disabling the component stops it.
 */
using UnityEngine;
using System.Collections;

public class TutorialArrow : MonoBehaviour
{
    private const float startLength = 85;
    public bool animated;
    public float animationTime;

    float endLength;

    public void OnEnable()
    {
        // Zero marks the target as not yet captured, so only the first enable reads it. A later
        // enable after being disabled mid-animation would otherwise capture a partial height as
        // the target.
        if (endLength == 0)
        {
            RectTransform rt = (RectTransform)this.transform;
            endLength = rt.sizeDelta.y;
        }
        if (animated)
            StartCoroutine("AnimateArrow");
    }

    public void OnDisable()
    {
        if (animated)
            StopCoroutine("AnimateArrow");
    }

    IEnumerator AnimateArrow()
    {
        float t = 0;
        RectTransform rt = (RectTransform)this.transform;
        while (t < animationTime)
        {
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathf.Lerp(startLength, endLength, t/animationTime));
            t += Time.deltaTime;
            yield return null;
        }
        // The loop can exit just short of the end, so the height is snapped to the exact target.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, endLength);
    }
}
