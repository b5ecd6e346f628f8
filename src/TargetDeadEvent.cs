/*
 * Event payload: the Target that died and the Damage involved.
 */
using UnityEngine;

public class TargetDeadEvent : GameEvent
{
    public Target target;
    public Damage damage;
}
