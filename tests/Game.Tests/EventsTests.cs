/*
 * Checks the Events hub: one handler added twice for an event type runs once per raise, ignores
 * other event types, and stops after removal.
 */
using UnityEngine;
using Xunit;

public class EventsTests : GameTest {
    int calls;
    void OnState(GameStateChangedEvent e) { calls++; }

    [Fact] // J14
    public void ListenersGetTheirExactTypeOnce() {
        Make<Events>();
        Events.instance.AddListener<GameStateChangedEvent>(OnState);
        // The second add of the same handler must not stack; the count stays 1 after one raise.
        Events.instance.AddListener<GameStateChangedEvent>(OnState);
        Events.instance.Raise(new GameStateChangedEvent(GameState.Paused));
        Assert.Equal(1, calls);
        Events.instance.Raise(new CageOpenEvent());
        Assert.Equal(1, calls);
        Events.instance.RemoveListener<GameStateChangedEvent>(OnState);
        Events.instance.Raise(new GameStateChangedEvent(GameState.Paused));
        Assert.Equal(1, calls);
    }
}
