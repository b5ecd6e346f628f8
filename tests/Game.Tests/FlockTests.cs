/*
 * Builds a guided flock with a bird prefab and runs it for one second. Afterwards it must hold
 * fifteen birds, each within two units of its centre and with a range of 2.
 */
using UnityEngine;
using Xunit;

public class FlockTests : GameTest {
    [Fact] // J79
    public void BirdsDriftNearTheFlock() {
        GameObject bird = Engine.Prefab("Bird", g => g.AddComponent<FlockedBird>().smoothTime = 0.5f);
        GuidedBirdFlock flock = null;
        Engine.Build(() => {
            flock = Make<GuidedBirdFlock>();
            flock.transform.position = new Vector3(10, 5, 0);
            flock.birdPrefab = bird;
        });
        Engine.Run(1f);
        Assert.Equal(15, flock.transform.childCount);
        foreach (Transform b in flock.transform) {
            // Casting to Vector2 drops the z offset, so only the distance in the plane is bounded.
            Assert.True(((Vector2)b.localPosition).magnitude <= 2f);
            Assert.Equal(2f, b.GetComponent<FlockedBird>().range);
        }
    }
}
