/*
 * Holds three integer IDs for a character, its weapon and its shield; SetValues overwrites all
 * three together.
 */
using UnityEngine;

public class CharSettings : MonoBehaviour {


    public int characterID;
    public int weaponID;
    public int shieldID;

	// Use this for initialization
	void Start () {
   
	}

    public void SetValues(int _characterID, int _weaponID, int _shieldID) {
        characterID   = _characterID;
        weaponID      = _weaponID;
        shieldID      = _shieldID; 
    }
}
