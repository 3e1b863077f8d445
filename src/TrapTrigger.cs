/*
 * Any collider entering this trigger plays the spikes clip on the assigned object.
 */
using UnityEngine;

public class TrapTrigger : MonoBehaviour {

    public GameObject spikes;

	// Use this for initialization
	void Start () {
	
	}

    void OnTriggerEnter(Collider other) {
        spikes.GetComponent<Animation>().Play("spikes");
    }

}
