/*
 * Wraps Input System actions behind axis-style queries. Start enables all seven actions. GetAxis
 * reads each action's current float value. GetButtonDown reports a press for this frame, using
 * each action's triggered flag or, for Menu, a flag set by the performed callback and cleared on
 * every Update.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GdInput : MonoBehaviour
{
    public InputAction runAction;
    public InputAction lookAction;
    public InputAction jumpAction;
    public InputAction digAction;
    public InputAction throwAction;
    public InputAction doAction;
    public InputAction menuAction;
    bool menuPressed;
    private void Start()
    {
        runAction.Enable();
        lookAction.Enable();
        jumpAction.Enable();
        digAction.Enable();
        throwAction.Enable();
        doAction.Enable();
        menuAction.Enable();
        // Menu presses are latched into menuPressed here rather than read from triggered, and
        // Update resets the flag each frame.
        menuAction.performed += (ctx => menuPressed = true);
    }
    private void Update()
    {
        menuPressed = false;
    }
    public float GetAxis(Axis a)
    {
        switch (a)
        {
            // Vertical is served by lookAction and Horizontal by runAction.
            case Axis.Vertical: return lookAction.ReadValue<float>();
            case Axis.Horizontal: return runAction.ReadValue<float>();
            case Axis.Jump: return jumpAction.ReadValue<float>();
            case Axis.Dig: return digAction.ReadValue<float>();
            case Axis.Throw: return throwAction.ReadValue<float>();
            case Axis.Do: return doAction.ReadValue<float>();
            case Axis.Menu: return menuAction.ReadValue<float>();
            default: return 0;
        }
    }

    public bool GetButtonDown(Axis a)
    {
        switch (a)
        {
            case Axis.Jump: return jumpAction.triggered;
            case Axis.Dig: return digAction.triggered;
            case Axis.Throw: return throwAction.triggered;
            case Axis.Do: return doAction.triggered;
            case Axis.Menu: return menuPressed;
            default: return false;
        }
    }
}
