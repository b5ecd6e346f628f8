/*
 * Event naming the trigger object whose linked cages should open.
 */
using UnityEngine;

public class CageOpenEvent : GameEvent
{
    public GameObject cageController;
}
