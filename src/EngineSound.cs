using UnityEngine;

/// <summary>
/// Stops the engine audio when the Thing on the same GameObject dies.
/// </summary>
public class EngineSound : SoundSource
{
    // this is private since we don't want this to accessible through the editor since the source component is set to play on awake
    private Thing owner;

    public override void Start()
    {
        base.Start();

        owner = GetComponent<Thing>();
        Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
    }

    public void OnThingDead(ThingDeadEvent e)
    {
        // ThingDeadEvent is raised for every Thing, so only this owner's death stops the sound.
        if (e.thing == owner)
        {
            AudioController.instance.StopLoop(source);
            Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
        }
    }

    public void OnDestroy()
    {
        // Events.instance returns null when no Events object can be found, for example while the
        // scene is torn down.
        if (Events.instance != null)
        {
            Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
        }
    }
}
