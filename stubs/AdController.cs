// Stand-in for the ad service: shows no ad, only logs what it was asked for.
using UnityEngine;

public class AdController : MonoBehaviour
{
    public static AdController Instance;

    void Awake()
    {
        Instance = this;
    }

    public void ShowInterstitial(int placement)
    {
        Debug.Log("Ad stand-in: interstitial " + placement + " not shown");
    }

    public void Reset()
    {
        Debug.Log("Ad stand-in: reset");
    }
}
