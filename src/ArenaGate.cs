using UnityEngine;
using Invector;

/// <summary>
/// The trigger in an arena gate: tells the GameManager when an enemy walks in through the entrance
/// or out through the exit.
/// </summary>
public class ArenaGate : MonoBehaviour
{
    public bool exit;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Enemy")
            return;
        v_AIController enemy = other.GetComponent<v_AIController>();
        if (exit)
            GameManager.Instance.OnEnemyExitArena(enemy);
        else
            GameManager.Instance.OnEnemyEnterArena(enemy);
    }
}
