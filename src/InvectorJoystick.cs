using UnityEngine;

/// <summary>
/// The on-screen joystick: in move mode it moves the character, otherwise it turns the camera.
/// </summary>
public class InvectorJoystick : MonoBehaviour
{
    public bool moveMode = true;

    public void ChangeMode(bool moveMode)
    {
        this.moveMode = moveMode;
    }
}
