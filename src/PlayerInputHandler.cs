/*
 * Turns PlayerInput's message callbacks (On plus the action name, taking an InputValue) into
 * properties that other components poll. Held flags follow press and release. Pressed flags are
 * one-frame pulses: they are set on press, never cleared on release, and reset together in
 * LateUpdate.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputHandler : MonoBehaviour
{
    public Vector2 MoveInput { get; private set; }
    public Vector2 LookInput { get; private set; }
    public bool JumpPressed { get; private set; }
    public bool AttackHeld { get; private set; }    // Fire: hold/tap
    public bool AttackPressed { get; private set; }  // Fire: single press (for semi-auto)
    public bool PreviousPressed { get; private set; }
    public bool NextPressed { get; private set; }
    public bool ReloadPressed { get; private set; }
    public bool AimHeld { get; private set; } // Aim down sight (right mouse)


    public void OnMove(InputValue value) => MoveInput = value.Get<Vector2>();
    public void OnLook(InputValue value) => LookInput = value.Get<Vector2>();

    public void OnJump(InputValue value)
    {
        JumpPressed = value.isPressed;
    }

    public void OnAttack(InputValue value)
    {
        AttackHeld = value.isPressed;
        // AttackHeld tracks the button, while AttackPressed latches on press only. A press and
        // release within one frame still leave AttackPressed true for that frame.
        if (value.isPressed)
            AttackPressed = true;
    }

    public void OnPrevious(InputValue value)
    {
        if (value.isPressed)
            PreviousPressed = true;
    }

    public void OnNext(InputValue value)
    {
        if (value.isPressed)
            NextPressed = true;
    }

    public void OnReload(InputValue value)
    {
        if (value.isPressed)
            ReloadPressed = true;
    }

    public void OnAim(InputValue value)
    {
        AimHeld = value.isPressed;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so components reading these flags in Update see each
    /// pulse for one frame.
    /// </summary>
    private void LateUpdate()
    {
        // Clear one-frame pulses after other scripts have used them
        JumpPressed = false;
        AttackPressed = false;
        PreviousPressed = false;
        NextPressed = false;
        ReloadPressed = false;
    }
}
