/*
 * Copies the active InControl device's left stick into touchInput each frame for other scripts to
 * read.
 */
using UnityEngine;
using InControl;


public class InputController : MonoBehaviour
{
    public InputController()
    {
        
    }

    [HideInInspector]
    public Vector2 touchInput { get; set; }

    public void Start()
    {
    }

    public void Update()
    {
        var inputDevice = InControl.InputManager.ActiveDevice;
        touchInput = inputDevice.LeftStick;
    }
}
