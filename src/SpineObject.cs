using UnityEngine;

/// <summary>
/// Marks a character's spine bone, where holstered weapons and the quiver hang.
/// </summary>
public class SpineObject : MonoBehaviour
{
}
