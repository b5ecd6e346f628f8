/*
 * Checks that an animated tutorial arrow snaps its height to 85 when activated, then grows toward
 * the height set before activation over its animation time, and leaves its width unchanged.
 */
using UnityEngine;
using Xunit;

public class TutorialArrowTests : GameTest {
    [Fact] // J99
    public void ArrowGrowsFrom85ToItsHeight() {
        var go = new GameObject("Arrow");
        go.SetActive(false);
        var rt = go.AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(40, 200);
        var arrow = go.AddComponent<TutorialArrow>();
        arrow.animated = true;
        arrow.animationTime = 1f;
        go.SetActive(true);
        Assert.Equal(85f, rt.sizeDelta.y);
        // Halfway through the one-second animation, the height must lie between 135 and 150, which
        // brackets 142.5, the linear midpoint of 85 and 200.
        Engine.Run(0.5f);
        Assert.InRange(rt.sizeDelta.y, 135f, 150f);
        Engine.Run(0.6f);
        Assert.InRange(rt.sizeDelta.y, 195f, 200f);
        Assert.Equal(40f, rt.sizeDelta.x);
    }
}
