using UnityEngine;

/// <summary>
/// The player's gold, kept through Preferences as the loan is.
/// </summary>
public class PlayerWallet : MonoBehaviour
{
    public static PlayerWallet instance;

    public float Balance
    {
        get { return Preferences.GetFloat("gold", 0.0f); }
    }

    void Awake()
    {
        instance = this;
    }

    public void Receive(float amount)
    {
        Preferences.SetFloat("gold", Balance + amount);
    }

    public void Pay(float amount)
    {
        Preferences.SetFloat("gold", Balance - amount);
    }
}
