using UnityEngine;

/// <summary>
/// What an inventory list button stands for.
/// </summary>
public class ItemData : MonoBehaviour
{
    public int uniqueID;
    public int count;
}
