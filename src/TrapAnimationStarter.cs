/*
 * Starts the named clip on this object's Animation component when the object starts, and keeps it
 * looping.
 */
using UnityEngine;

public class TrapAnimationStarter : MonoBehaviour {

    public string animationName = string.Empty;

	// Use this for initialization
	void Start () {
        gameObject.GetComponent<Animation>().wrapMode = WrapMode.Loop;
        gameObject.GetComponent<Animation>().Play(animationName);
	}
}
