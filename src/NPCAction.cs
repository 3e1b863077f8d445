using UnityEngine;
using Invector;

/// <summary>
/// The hire trigger under a companion in the store: when the controlled player walks into it, it
/// shows the message and, if the wallet covers the price, pays it and hires the companion.
/// </summary>
public class NPCAction : MonoBehaviour
{
    public string message;

    void OnTriggerEnter(Collider other)
    {
        v_AICompanion companion = GetComponentInParent<v_AICompanion>();
        if (other.gameObject != GameManager.Instance.GetCurrentPlayer() || companion.playable)
            return;
        Debug.Log(message);
        if (PlayerWallet.instance.Balance < companion.price)
            return;
        PlayerWallet.instance.Pay(companion.price);
        GameManager.Instance.OnCompanionHired(companion.gameObject);
    }
}
