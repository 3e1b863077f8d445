/*
 * Runs a wave-based arena session. Start builds every player, companion and merchant object from
 * prefabs and saved preferences, keeps most of them inactive, and then either begins a wave or
 * opens the companion store. Slot i of players and slot i of companions are two forms of one
 * character, and SwapPlayerSettings moves position, health and weapons between them whenever
 * control changes; currentPlayer selects the slot. During a wave, spawnedEnemies counts enemies
 * still entering and enemiesLeft counts those still to die, so the last kill calls OnWaveFinished.
 * After a lost wave the survivors are sent out through the last gate, and OnEnemyExitArena reopens
 * the store once the arena is empty. The wave number and kill count are stored in PlayerPrefs
 * through properties that also report them to the social leaderboard.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Invector.CharacterController;
using Invector;

using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.Events;
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Update shows this panel when only the default player can take control and its health is
	/// zero; checking its activeSelf keeps that block from running again on later frames.
	/// </summary>
	public GameObject ExitPanel;

	/// <summary>
	/// Start fills these from the price strings kept in PlayerPrefs, one key per gold pack, and
	/// falls back to fixed labels when no price has been stored.
	/// </summary>
	public Text _500GoldPriceText;
	public Text _1000GoldPriceText;
	public Text _2000GoldPriceText;
	public Text _5000GoldPriceText;
	public Text _10000GoldPriceText;

	/// <summary>
	/// spawnedEnemies counts enemies that have not yet entered the arena (or, after a loss, have
	/// not yet left it); enemiesLeft counts enemies that must still die for the wave to end.
	/// </summary>
	int spawnedEnemies, enemiesLeft;
	/// <summary>
	/// Index into both players and companions for the character the user controls; 0 is the default
	/// player.
	/// </summary>
	int currentPlayer;
	/// <summary>
	/// Holds one instance per player prefab, all created in Start; a slot is active only while it
	/// is the controlled form of its character.
	/// </summary>
	List<GameObject> players;
	/// <summary>
	/// Holds one instance per companion prefab, aligned by index with players; a companion counts
	/// as on the team while it is active and its v_AICompanion is playable.
	/// </summary>
	List<GameObject> companions;
	List<GameObject> merchants;
	/// <summary>
	/// Starts true so that the first wave or the store can begin; NextWave sets it false, and it
	/// turns true again when the last enemy dies or the wave is lost.
	/// </summary>
	bool waveFinished = true;
	/// <summary>
	/// When true, Start begins a wave at once; WaveTypeButton toggles it and OnEnemyExitArena
	/// clears it.
	/// </summary>
	bool isAutoWave;
	/// <summary>
	/// Set by OnLooseWave; while it is set, OnEnemyDead treats enemy deaths as exits rather than
	/// kills.
	/// </summary>
	bool isGameOver;
	/// <summary>
	/// Shared spirit value clamped to 0..100 and copied into whichever character is controlled; it
	/// drops when a non-Player-tagged character dies and rises with each enemy kill.
	/// </summary>
	float playerSpirit = 100;
	float playerSpiritDecrement = 5;
	float playerSpiritIncrement = 1;
	bool moveJoyMode = true;
	/// <summary>
	/// Seconds between each merchant or companion entering or leaving the store; double this value
	/// is the pause before the gates close.
	/// </summary>
	float storeSpawnDelay = 0.6f;

	[HideInInspector]
	public List<string> EquipGOID = null;


	/// <summary>
	/// Gate animators driven by the "open" and "close" triggers; gates 0 and 1 open for the store,
	/// and the last gate is the exit used after a lost wave.
	/// </summary>
	public Animator[] gates;
	public Transform[] playerSpawnPoints;
	public Transform[] enemySpawnPoints;
	/// <summary>
	/// Store and hired points are indexed by companion slot minus one, so companion slot 1 uses
	/// element 0.
	/// </summary>
	public Transform[] companionStorePoints;
	public Transform[] companionHiredPoints;
	/// <summary>
	/// Each merchant walks to its own point, so this array needs at least as many entries as
	/// merchantPrefabs.
	/// </summary>
	public Transform[] merchantPoints;
	public vWaypointArea startWaypointArea, finishWaypointArea;

	public GameObject[] playerPrefabs;
	public GameObject[] companionPrefabs;
	public GameObject[] merchantPrefabs;
	public GameObject[] enemyPrefabs;
	/// <summary>
	/// Saved weapon and shield numbers are indexes into these two arrays; getWeaponIndex and
	/// getShieldIndex map a held item's uniqueID back to that index.
	/// </summary>
	public GameObject[] weaponPrefabs;
	public GameObject[] shieldPrefabs;

	public CanvasGroup hudPanel;
	public CanvasGroup controlsPanel;
	public CanvasGroup gameOverPanel;
	public CanvasGroup pausePanel;
	public CanvasGroup completePanel;
	public CanvasGroup rewardPanel;

	public Text waveLabel;
	public Text killLabel;
	public Text timeLabel;
	public Text waveTypeButtonLabel;
	public Text joyModeLabel;
	public Text earnedText;

	public Button nextWaveButton;
	public Button lockOnButton;

	public Text hiredText;
	public Text notHiredText;

	/// <summary>
	/// These four corners bound the rectangle that SetPotionPosition samples: the x span comes from
	/// the upper pair and the z span from the right-hand pair.
	/// </summary>
	public Transform leftUpperBound;
	public Transform rightUpperBound;
	public Transform leftBottomBound;
	public Transform rightBottomBound;

	/// <summary>
	/// Hidden when a wave starts and shown when GoToMarket opens the store.
	/// </summary>
	public GameObject rewardAdButton;

	/// <summary>
	/// Assigned in Awake, so a second GameManager in the scene replaces the first as the one other
	/// scripts reach.
	/// </summary>
	public static GameManager Instance;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Stored under the PlayerPrefs key "wave" instead of a field, so the value survives between
	/// sessions; negative values are dropped without saving, and any other value is saved and
	/// reported.
	/// </summary>
	int currentWave
	{
		set
		{
			if (value < 0)
				return;
			// The score is reported only for a signed-in user, and the callback only logs the
			// result; the PlayerPrefs write below runs whether or not the report succeeds.
			if (Social.localUser.authenticated)
			{
				string leaderboardId = "YOUR_WAVE_LEADERBOARD_ID";
				Social.ReportScore(value, leaderboardId, (bool success) =>
				{
					if (success)
						Debug.Log("Update Score Success");
					else
						Debug.Log("Update Score Fail");
				});
			}
			PlayerPrefs.SetInt("wave", value);
		}
		get { return PlayerPrefs.GetInt("wave", 0); }
	}

	/// <summary>
	/// Works like currentWave under the key "kill" but has no negative check; kills++ reads the
	/// stored value, adds one, then saves and reports it.
	/// </summary>
	int kills
	{
		set
		{
			if (Social.localUser.authenticated)
			{
				string leaderboardId = "YOUR_KILL_LEADERBOARD_ID";
				Social.ReportScore(value, leaderboardId, (bool success) =>
				{
					if (success)
						Debug.Log("Update Score Success");
					else
						Debug.Log("Update Score Fail");
				});
			}
			PlayerPrefs.SetInt("kill", value);
		}
		get { return PlayerPrefs.GetInt("kill", 0); }
	}

	InvectorJoystick joystick;
	void Start()
	{
		// The labels show the totals stored by earlier play before anything is spawned.
		killLabel.text = "KILL: " + kills;
		waveLabel.text = "WAVE: " + currentWave;
		timeLabel.text = "TIME: " + Timer.instance.GetStartTime();

		_500GoldPriceText.text = PlayerPrefs.GetString("_500GoldConsumablePrice", "0.5 $");
		_1000GoldPriceText.text = PlayerPrefs.GetString("_1000GoldConsumablePrice", "1 $");
		_2000GoldPriceText.text = PlayerPrefs.GetString("_2000GoldConsumablePrice", "2 $");
		_5000GoldPriceText.text = PlayerPrefs.GetString("_5000GoldConsumablePrice", "5 $");
		_10000GoldPriceText.text = PlayerPrefs.GetString("_10000GoldConsumablePrice", "10 $");

		// LoadPlayer hooks OnPlayerDead to each player's death event; every player starts at the
		// first spawn point and is hidden until it is needed.
		players = new List<GameObject>();
		for (int i = 0; i < playerPrefabs.Length; i++)
		{
			var player = LoadPlayer(i, 0, 0, playerSpawnPoints[0].position, playerSpawnPoints[0].rotation);

			players.Add(player);
			player.SetActive(false);
		}
		// Only slot 0 is shown at start, and it gets its saved weapon, shield and health.
		players[0].SetActive(true);
		AddWeapons(players[0], Preferences.GetInt("player_weapon0", -1), Preferences.GetInt("player_shield0", -1));
		AddSpineRoot(players[0]);
		// Saved health falls back to max health, and a saved value of zero or less becomes 1 so
		// the player does not load dead.
		float health = Preferences.GetFloat("health0", players[0].GetComponent<vCharacter>().maxHealth);

		if (health <= 0)
		{
			health = 1;

		}

		// The health is applied after 0.3 seconds; ChangeParams also updates the HUD when the
		// character is a vThirdPersonController.
		StartCoroutine(ChangeParams(players[0].GetComponent<vCharacter>(), health, 0.3f));

		companions = new List<GameObject>();
		for (int i = 0; i < companionPrefabs.Length; i++)
		{
			var comp = LoadCompanion(i, 0, 0, Vector3.zero, Quaternion.Euler(0, 180, 0));
			companions.Add(comp);

			// A companion saved as hired goes to its hired point with its saved weapons and
			// health, is marked playable and has its NPCAction sphere collider turned off; any
			// other companion stays hidden until the store shows it.
			if (Preferences.GetBool("companion_hired" + i, false))
			{
				companions[i].transform.position = companionHiredPoints[i - 1].position;
				companions[i].transform.forward = companionHiredPoints[i - 1].forward;

				AddWeapons(companions[i], Preferences.GetInt("player_weapon" + i, -1), Preferences.GetInt("player_shield" + i, -1));
				AddSpineRoot(companions[i]);
				health = Preferences.GetFloat("health" + i, companions[i].GetComponent<vCharacter>().maxHealth);
				StartCoroutine(ChangeParams(companions[i].GetComponent<vCharacter>(), health, 0.3f));
				// The saved health is set immediately here, and the delayed ChangeParams call sets
				// it again.
				companions[i].GetComponent<vCharacter>().currentHealth = Preferences.GetFloat("health" + i, companions[i].GetComponent<vCharacter>().maxHealth);

				companions[i].GetComponentInChildren<NPCAction>().GetComponent<SphereCollider>().enabled = false;
				companions[i].GetComponent<v_AICompanion>().playable = true;
			}
			else
			{
				companions[i].SetActive(false);
			}
		}
		UpdateCompanionsTarget(players[0]);

		// Merchants are created hidden at the origin; ShowCompanionsStore moves them into place.
		merchants = new List<GameObject>();
		for (int i = 0; i < merchantPrefabs.Length; i++)
		{
			var merch = Instantiate(merchantPrefabs[i], Vector3.zero, Quaternion.Euler(0, 180, 0));
			merchants.Add(merch);

			merchants[i].SetActive(false);
		}

		// isAutoWave is false on a fresh object, so Start normally stops the timer and opens the
		// store.
		if (isAutoWave)
			NextWave();
		else
		{
			Timer.instance.StopTimer();
			StartCoroutine(ShowCompanionsStore());
		}
		// ChangeJoystickMode uses this reference, so the mode switch depends on an
		// InvectorJoystick existing when Start runs.
		joystick = FindObjectOfType<InvectorJoystick>();



	}


	#region Joystick

	/// <summary>
	/// After 0.3 seconds this turns weapons on or off for the controlled character and every active
	/// playable companion, and shows or hides the HUD attack button to match.
	/// </summary>
	public void SetWeaponsEnabled(bool enabled)
	{
		StartCoroutine(ChangeWeaponsState(enabled, 0.3f));
	}

	IEnumerator ChangeWeaponsState(bool enabled, float delay)
	{
		yield return new WaitForSeconds(delay);
		players[currentPlayer].GetComponent<vMeleeManager>().SetWeaponsEnabled(enabled);
		foreach (var comp in companions)
		{
			if (comp.activeInHierarchy && comp.GetComponent<v_AICompanion>().playable)
			{
				comp.GetComponent<vMeleeManager>().SetWeaponsEnabled(enabled);
			}
		}
		vHUDController.instance.attackButton.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Finds a weapon's index by a linear search over weaponPrefabs; a negative ID or an ID with no
	/// match gives -1, which AddWeapons treats as no weapon. Example: if weaponPrefabs[2] has
	/// uniqueID 7, getWeaponIndex(7) returns 2.
	/// </summary>
	int getWeaponIndex(int uniqueID)
	{
		if (uniqueID < 0)
		{
			return -1;
		}
		for (int i = 0; i < weaponPrefabs.Length; i++)
		{
			if (weaponPrefabs[i].GetComponent<vMeleeWeapon>().uniqueID == uniqueID)
			{
				return i;
			}
		}
		return -1;

	}

	/// <summary>
	/// Performs the same uniqueID-to-index lookup over shieldPrefabs.
	/// </summary>
	int getShieldIndex(int uniqueID)
	{
		if (uniqueID < 0)
		{
			return -1;
		}
		for (int i = 0; i < shieldPrefabs.Length; i++)
		{
			if (shieldPrefabs[i].GetComponent<vMeleeWeapon>().uniqueID == uniqueID)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Toggles the joystick between moving and rotating; rotate mode also drops any lock-on and
	/// hides the lock-on button, which comes back in move mode.
	/// </summary>
	public void ChangeJoystickMode()
	{
		if (moveJoyMode)
		{
			moveJoyMode = false;
			joyModeLabel.text = "ROTATE";
			FindObjectOfType<vMeleeCombatInput>().SetLockOff();
			lockOnButton.gameObject.SetActive(false);
		}
		else
		{
			moveJoyMode = true;
			joyModeLabel.text = "MOVE";
			lockOnButton.gameObject.SetActive(true);
		}
		joystick.ChangeMode(moveJoyMode);
	}

	#endregion

	#region Player

	/// <summary>
	/// Counts the characters that can still take control: 1 for the default player, plus each
	/// active playable companion, plus one more when a companion slot is in control while slot 0
	/// has zero health. Example: slot 2 in control, default player dead, one other playable
	/// companion active gives 1 + 1 + 1 = 3.
	/// </summary>
	int GetPlayersCount()
	{
		int count = 1;
		for (int i = 0; i < companions.Count; i++)
		{
			if (companions[i].activeInHierarchy && companions[i].GetComponent<v_AICompanion>().playable)
			{
				count++;
			}
		}
		bool playerDead = players[0].GetComponent<vCharacter>().currentHealth == 0;
		if (currentPlayer > 0 && playerDead)
		{
			count++;
		}
		return count;

	}

	/// <summary>
	/// Hands the controlled slot back to its companion form, then moves control to slot 0 by
	/// swapping companions[0] into players[0] and retargets the camera and followers; when slot 0
	/// already has control it does nothing.
	/// </summary>
	public void ChangeToDefaultPlayer()
	{
		if (currentPlayer > 0)
		{
			SwapPlayerSettings(players[currentPlayer], companions[currentPlayer]);
			currentPlayer = 0;
			SwapPlayerSettings(companions[currentPlayer], players[currentPlayer]);
			FindObjectOfType<vThirdPersonCamera>().SetTarget(players[currentPlayer].transform);
			UpdateCompanionsTarget(players[currentPlayer]);
		}
	}

	/// <summary>
	/// Chooses who the user controls after a death or a switch request. With one character left,
	/// control goes to slot 0 and the wave is lost if that character is dead. With two left, the
	/// default player dead and a companion slot in control, that companion's death loses the wave.
	/// Otherwise the current slot returns to AI control, or is torn down if it died, and control
	/// moves to the next active playable companion slot.
	/// </summary>
	public void ChangeCurrentPlayer(bool playerDead)
	{
		int playerCount = GetPlayersCount();
		bool isDefaultPlayerDead = players[0].GetComponent<vCharacter>().currentHealth == 0;
		Debug.Log(currentPlayer + " " + isDefaultPlayerDead + " " + playerCount);
		if (playerCount == 1)
		{
			currentPlayer = 0;
			players[currentPlayer].SetActive(true);
			FindObjectOfType<vThirdPersonCamera>().SetTarget(players[currentPlayer].transform);
			if (isDefaultPlayerDead)
				OnLooseWave();
		}
		else if (playerCount == 2 && isDefaultPlayerDead && currentPlayer > 0)
		{
			if (playerDead)
			{
				RemoveSpineRoot(players[currentPlayer]);
				// The dead body stays visible for 3 seconds before it is hidden.
				StartCoroutine(DeactivatePlayerAfterSeconds(players[currentPlayer], 3.0f));
				currentPlayer = 0;
				players[currentPlayer].SetActive(true);
				FindObjectOfType<vThirdPersonCamera>().SetTarget(players[currentPlayer].transform);
				OnLooseWave();
			}
		}
		else
		{
			Debug.Log("what?");
			// Change to companion
			if (playerDead)
			{
				RemoveSpineRoot(players[currentPlayer]);
				if (currentPlayer > 0)
				{
					StartCoroutine(DeactivatePlayerAfterSeconds(players[currentPlayer], 3.0f));
				}
			}
			else
				SwapPlayerSettings(players[currentPlayer], companions[currentPlayer]);

			// then find next active companion
			Debug.Log(currentPlayer);
			// The inner loop wraps past the end back to 0 and stops at the first active playable
			// companion slot; the outer loop searches again while it lands on slot 0 with the
			// default player dead. Example: from slot 1, with slot 2 inactive and slot 3 playable,
			// it steps to 2 and then stops at 3.
			do
			{
				do
				{
					currentPlayer += 1;
					if (currentPlayer >= players.Count)
						currentPlayer = 0;
				} while (!companions[currentPlayer].activeInHierarchy || !companions[currentPlayer].GetComponent<v_AICompanion>().playable);
			} while (isDefaultPlayerDead && currentPlayer == 0);

			Debug.Log("Cur: " + currentPlayer);
			// swap companion with player
			SwapPlayerSettings(companions[currentPlayer], players[currentPlayer]);
			FindObjectOfType<vThirdPersonCamera>().SetTarget(players[currentPlayer].transform);

			UpdateCompanionsTarget(players[currentPlayer]);
		}
	}

	/// <summary>
	/// Turns off movement and combat input at once so the dead body takes no input, then turns them
	/// back on just before hiding the object, so the next SetActive(true) finds them enabled.
	/// </summary>
	IEnumerator DeactivatePlayerAfterSeconds(GameObject player, float seconds)
	{
		player.GetComponent<vThirdPersonController>().enabled = false;
		player.GetComponent<vMeleeCombatInput>().enabled = false;

		yield return new WaitForSeconds(seconds);

		player.GetComponent<vThirdPersonController>().enabled = true;
		player.GetComponent<vMeleeCombatInput>().enabled = true;
		player.SetActive(false);
	}

	/// <summary>
	/// Moves a character from player1 to player2: CharSettings IDs, current health, position,
	/// rotation and held weapons. The weapons are read from player1's melee manager, its hand slots
	/// are cleared, and player2 collects the same weapon objects after it is activated and placed.
	/// The spine root comes off player1 before the copy and is added to player2 afterwards.
	/// </summary>
	void SwapPlayerSettings(GameObject player1, GameObject player2)
	{
		print("SetWeapon--1");
		RemoveSpineRoot(player1);

		var characterID = player1.GetComponent<CharSettings>().characterID;
		var weaponID = player1.GetComponent<CharSettings>().weaponID;
		var shieldID = player1.GetComponent<CharSettings>().shieldID;
		var pos = player1.transform.position;
		var rot = player1.transform.rotation;
		float health = player1.GetComponent<vCharacter>().currentHealth;

		var mm = player1.GetComponent<vMeleeManager>();
		var leftWeapon = mm.leftWeapon;
		var rightWeapon = mm.rightWeapon;
		if (leftWeapon)
		{
			leftWeapon.GetComponentInChildren<vCollectableStandalone>().CollectWeapon(player1);
		}
		if (rightWeapon)
		{
			rightWeapon.GetComponentInChildren<vCollectableStandalone>().CollectWeapon(player1);
		}

		mm.SetLeftWeapon((GameObject)null);
		mm.SetRightWeapon((GameObject)null);

		// player1 is hidden before player2 is shown, so the two forms are not active at the same
		// time.
		player1.SetActive(false);

		player2.SetActive(true);
		player2.GetComponent<CharSettings>().SetValues(characterID, weaponID, shieldID);
		player2.GetComponent<vCharacter>().currentHealth = health;
		player2.transform.position = pos;
		player2.transform.rotation = rot;

		if (leftWeapon)
		{
			leftWeapon.GetComponentInChildren<vCollectableStandalone>().CollectWeapon(player2);
		}
		if (rightWeapon)
		{
			rightWeapon.GetComponentInChildren<vCollectableStandalone>().CollectWeapon(player2);
		}

		AddSpineRoot(player2);
	}
	#endregion

	#region AI and characters creation

	/// <summary>
	/// Archers get detection, chase and strafe ranges multiplied by 100 and fixed attack timing
	/// with one attack at a time; companions and enemies get these values copied from the first
	/// companion or enemy prefab. The archer case multiplies the current values, so a range of 5
	/// becomes 500 after one call and 50000 after two.
	/// </summary>
	public void ChangeAIBehaviour(v_AIController controller, bool isCompanion, bool isArcher)
	{
		if (isArcher)
		{ // archer
			controller.maxDetectDistance *= 100.0f;
			controller.minDetectDistance *= 100.0f;

			controller.distanceToLostTarget *= 100.0f;
			controller.chaseStopDistance *= 100.0f;
			controller.strafeDistance *= 100.0f;


			controller.minTimeToAttack = 2.0f;
			controller.maxTimeToAttack = 5.0f;
			controller.chanceToBlockInStrafe = 0.0f;
			controller.chanceToBlockAttack = 0.1f;
			controller.randomAttackCount = false;
			controller.maxAttackCount = 1;
		}
		else if (isCompanion)
		{ // any companion
			var prefab = companionPrefabs[0].GetComponent<v_AIController>();
			controller.maxDetectDistance = prefab.maxDetectDistance;
			controller.minDetectDistance = prefab.minDetectDistance;

			controller.distanceToLostTarget = prefab.distanceToLostTarget;
			controller.chaseStopDistance = prefab.chaseStopDistance;
			controller.strafeDistance = prefab.strafeDistance;

			controller.minTimeToAttack = prefab.minTimeToAttack;
			controller.maxTimeToAttack = prefab.maxTimeToAttack;
			controller.chanceToBlockInStrafe = prefab.chanceToBlockInStrafe;
			controller.chanceToBlockAttack = prefab.chanceToBlockAttack;
			controller.randomAttackCount = prefab.randomAttackCount;
			controller.maxAttackCount = prefab.maxAttackCount;
		}
		else
		{ // enemies
			var prefab = enemyPrefabs[0].GetComponent<v_AIController>();
			controller.maxDetectDistance = prefab.maxDetectDistance;
			controller.minDetectDistance = prefab.minDetectDistance;

			controller.distanceToLostTarget = prefab.distanceToLostTarget;
			controller.chaseStopDistance = prefab.chaseStopDistance;
			controller.strafeDistance = prefab.strafeDistance;

			controller.minTimeToAttack = prefab.minTimeToAttack;
			controller.maxTimeToAttack = prefab.maxTimeToAttack;
			controller.chanceToBlockInStrafe = prefab.chanceToBlockInStrafe;
			controller.chanceToBlockAttack = prefab.chanceToBlockAttack;
			controller.randomAttackCount = prefab.randomAttackCount;
			controller.maxAttackCount = prefab.maxAttackCount;

		}
	}


	/// <summary>
	/// Creates a player, subscribes OnPlayerDead to its death event, seeds it with the shared
	/// spirit value and attaches CharSettings with the given IDs. A health above zero is applied
	/// after 0.3 seconds, while the default -1 keeps the prefab's health. The camera is pointed at
	/// each new player.
	/// </summary>
	GameObject LoadPlayer(int playerID, int weaponID, int shieldID, Vector3 position, Quaternion rotation, float health = -1.0f)
	{
		var player = Instantiate(playerPrefabs[playerID], position, rotation);
		player.GetComponent<vCharacter>().onDead.AddListener(OnPlayerDead);
		player.GetComponent<vCharacter>().currentSpirit = playerSpirit;

		if (health > 0)
		{
			StartCoroutine(ChangeParams(player.GetComponent<vCharacter>(), health, 0.3f));
		}

		var cs = player.AddComponent<CharSettings>();
		cs.SetValues(playerID, weaponID, shieldID);

		FindObjectOfType<vThirdPersonCamera>().SetTarget(player.transform);

		return player;
	}

	/// <summary>
	/// Skips any ID outside its prefab array, including the -1 from the index lookups; a bow
	/// returns before any shield is added. Example: weapon 3 that is not a bow with shield 1
	/// collects both items; weapon -1 with shield 1 collects only the shield.
	/// </summary>
	void AddWeapons(GameObject player, int weaponID, int shieldID)
	{
		if (weaponID >= 0 && weaponID < weaponPrefabs.Length)
		{
			var wp = Instantiate(weaponPrefabs[weaponID]);
			wp.GetComponentInChildren<vCollectableStandalone>().CollectWeapon(player);
			if (wp.GetComponent<vMeleeWeapon>().isBow)
				return;
		}
		if (shieldID >= 0 && shieldID < shieldPrefabs.Length)
		{
			var sw = Instantiate(shieldPrefabs[shieldID]);
			sw.GetComponentInChildren<vCollectableStandalone>().CollectWeapon(player);
		}

	}

	/// <summary>
	/// Works like LoadPlayer but leaves spirit and the camera target unchanged.
	/// </summary>
	GameObject LoadCompanion(int compID, int weaponID, int shieldID, Vector3 position, Quaternion rotation, float health = -1.0f)
	{

		var comp = Instantiate(companionPrefabs[compID], position, rotation);

		var cs = comp.AddComponent<CharSettings>();
		cs.SetValues(compID, weaponID, shieldID);

		comp.GetComponent<vCharacter>().onDead.AddListener(OnPlayerDead);

		if (health > 0)
		{
			StartCoroutine(ChangeParams(comp.GetComponent<vCharacter>(), health, 0.3f));
		}

		return comp;

	}

	/// <summary>
	/// Equips an AI directly through its melee manager: on the new instance, the pickup sphere
	/// collider and the box collider are turned off and the rigidbody is made kinematic. A bow goes
	/// into both hands, gets the same archer tuning as ChangeAIBehaviour, and skips the shield; any
	/// other weapon goes into the right hand, with the shield (default index 4) in the left.
	/// </summary>
	void SetWeapons(v_AIController ai, int weaponID, int shieldID = 4)
	{
		print("SetWeapon--2");
		if (weaponID >= weaponPrefabs.Length)
		{
			return;
		}
		vMeleeWeapon wp = Instantiate(weaponPrefabs[weaponID]).GetComponent<vMeleeWeapon>();
		wp.GetComponentInChildren<vCollectableStandalone>().GetComponent<SphereCollider>().enabled = false;
		wp.GetComponent<Rigidbody>().isKinematic = true;
		wp.GetComponent<BoxCollider>().enabled = false;

		vMeleeManager mm = ai.GetComponent<vMeleeManager>();

		if (wp.isBow)
		{
			ai.maxDetectDistance *= 100.0f;
			ai.minDetectDistance *= 100.0f;

			ai.distanceToLostTarget *= 100.0f;
			ai.chaseStopDistance *= 100.0f;
			ai.strafeDistance *= 100.0f;


			ai.minTimeToAttack = 2.0f;
			ai.maxTimeToAttack = 5.0f;
			ai.chanceToBlockInStrafe = 0.0f;
			ai.chanceToBlockAttack = 0.1f;
			ai.randomAttackCount = false;
			ai.maxAttackCount = 1;
			mm.SetLeftWeapon(wp);
			mm.SetRightWeapon(wp);
		}
		else
		{
			mm.SetRightWeapon(wp);
		}

		if (shieldID >= shieldPrefabs.Length || wp.isBow)
		{
			return;
		}
		vMeleeWeapon sw = Instantiate(shieldPrefabs[shieldID]).GetComponent<vMeleeWeapon>();
		sw.GetComponentInChildren<vCollectableStandalone>().GetComponent<SphereCollider>().enabled = false;
		sw.GetComponent<Rigidbody>().isKinematic = true;
		sw.GetComponent<BoxCollider>().enabled = false;

		mm.SetLeftWeapon(sw);
	}

	/// <summary>
	/// Inserts an empty "SpineRoot" transform between the SpineObject and its parent, at zero local
	/// offset and rotation; the Transform.parent setter keeps the spine's world placement.
	/// </summary>
	void AddSpineRoot(GameObject go)
	{
		Transform spine = go.GetComponentInChildren<SpineObject>().transform;

		Transform root = new GameObject("SpineRoot").transform;
		root.SetParent(spine.parent);
		root.localPosition = Vector3.zero;
		root.localRotation = Quaternion.identity;

		spine.parent = root;
	}

	/// <summary>
	/// Undoes AddSpineRoot by moving the spine up to the root's parent and destroying the root; the
	/// name check means a character without a root is left unchanged.
	/// </summary>
	void RemoveSpineRoot(GameObject go)
	{
		Transform spine = go.GetComponentInChildren<SpineObject>().transform;
		if (spine.parent.name == "SpineRoot")
		{
			Transform root = spine.parent;
			spine.parent = root.parent;
			Destroy(root.gameObject);
		}


	}

	/// <summary>
	/// The delay gives a newly instantiated character time to run its own setup before its health
	/// is overwritten.
	/// </summary>
	IEnumerator ChangeParams(vCharacter character, float health, float delay)
	{
		yield return new WaitForSeconds(delay);
		character.currentHealth = health;
		if (character is vThirdPersonController)
		{
			FindObjectOfType<vHUDController>().SetParamsImmediately(health);
		}
	}

	#endregion

	#region Companions Shop

	/// <summary>
	/// Runs the between-wave store as a timed sequence: open gates 0 and 1, walk each merchant to
	/// its point, send hired companions to their hired points, revive unhired ones at the spawn
	/// point and walk them to store points, then close the gates and show the next-wave button.
	/// With 2 merchants, 3 unhired companions and a 0.6 s delay, this takes 0.6 + 1.2 + 1.8 + 1.2 =
	/// 4.8 s.
	/// </summary>
	IEnumerator ShowCompanionsStore()
	{
		nextWaveButton.gameObject.SetActive(false);
		SetGatesOpened(0, true);
		SetGatesOpened(1, true);
		yield return new WaitForSeconds(storeSpawnDelay);

		for (int i = 0; i < merchantPrefabs.Length; i++)
		{
			var position = enemySpawnPoints[0].position;
			merchants[i].SetActive(true);
			merchants[i].transform.position = position;
			merchants[i].transform.rotation = Quaternion.Euler(0, 180, 0);
			var ai = merchants[i].GetComponent<v_AICompanion>();
			ai.SetMoveToPoint(merchantPoints[i], true);
			yield return new WaitForSeconds(storeSpawnDelay);
		}

		for (int i = 1; i < companions.Count; i++)
		{
			if (companions[i].activeInHierarchy && companions[i].GetComponent<v_AICompanion>().playable)
			{
				companions[i].GetComponent<v_AICompanion>().SetMoveToPoint(companionHiredPoints[i - 1], false);
			}
			// A hired companion under the player's control has its AI body off, and is left as it is.
			else if (i != currentPlayer)
			{
				var position = enemySpawnPoints[0].position;
				if (!companions[i].activeInHierarchy)
				{
					companions[i].SetActive(true);
					companions[i].transform.position = position;
					companions[i].transform.rotation = Quaternion.Euler(0, 180, 0);
					// The matching player slot is activated just long enough to revive it at full
					// health and then hidden, so a later swap into that slot starts alive.
					players[i].SetActive(true);
					players[i].GetComponent<vCharacter>().WakeUp(players[i].GetComponent<vCharacter>().maxHealth);
					players[i].SetActive(false);
				}
				var ai = companions[i].GetComponent<v_AICompanion>();
				// The NPC prompt shows the hire price taken from the companion's v_AICompanion.
				companions[i].GetComponentInChildren<NPCAction>().message = "Hire: " + ai.price + " Gold";
				companions[i].GetComponentInChildren<NPCAction>().GetComponent<SphereCollider>().enabled = false;
				ai.WakeUp(ai.maxHealth);
				ai.SetMoveToPoint(companionStorePoints[i - 1], true);
				yield return new WaitForSeconds(storeSpawnDelay);
			}

		}
		yield return new WaitForSeconds(storeSpawnDelay * 2);

		SetGatesOpened(0, false);
		SetGatesOpened(1, false);
		nextWaveButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Walks the unhired companions and then every merchant out to the first enemy spawn point, one
	/// per delay, and then points the hired companions at the controlled character; CreateWave
	/// waits for this coroutine to finish.
	/// </summary>
	IEnumerator HideCompanionsStore()
	{
		for (int i = 1; i < companions.Count; i++)
		{
			if (!companions[i].activeInHierarchy)
				continue;
			if (companions[i].activeInHierarchy && !companions[i].GetComponent<v_AICompanion>().playable)
			{
				companions[i].GetComponent<v_AICompanion>().SetMoveToGates(enemySpawnPoints[0]);
				yield return new WaitForSeconds(storeSpawnDelay);
			}
		}
		for (int i = 0; i < merchantPrefabs.Length; i++)
		{
			var ai = merchants[i].GetComponent<v_AICompanion>();
			ai.SetMoveToGates(enemySpawnPoints[0]);
			yield return new WaitForSeconds(storeSpawnDelay);
		}
		UpdateCompanionsTarget(players[currentPlayer]);
		yield return new WaitForSeconds(storeSpawnDelay * 2);
	}

	/// <summary>
	/// Marks the companion playable, saves it as hired under its CharSettings characterID (the key
	/// Start reads), cancels any LeanTween on it and sends it to the hired point at that ID minus
	/// one.
	/// </summary>
	public void OnCompanionHired(GameObject comp)
	{
		comp.GetComponent<v_AICompanion>().playable = true;
		Preferences.SetBool("companion_hired" + comp.GetComponentInParent<CharSettings>().characterID, true);
		LeanTween.cancel(comp);
		comp.GetComponent<v_AICompanion>().SetMoveToPoint(companionHiredPoints[comp.GetComponentInParent<CharSettings>().characterID - 1], false);
	}

	/// <summary>
	/// Only active playable companions get the new follow target; store companions and hidden slots
	/// keep theirs.
	/// </summary>
	void UpdateCompanionsTarget(GameObject player)
	{
		foreach (var comp in companions)
		{
			if (comp.activeInHierarchy && comp.GetComponent<v_AICompanion>().playable)
			{
				comp.GetComponent<v_AICompanion>().SetFollowTarget(player.transform);
			}
		}
	}



	#endregion

	/// <summary>
	/// Each frame checks for game over: when only the default player can take control and its
	/// health is zero, the wave and kill totals are set to 0 (which also reports 0 to the
	/// leaderboards) and ExitPanel is shown. The keys O, I, M and K trigger wake-up, open the
	/// inventory, toggle 4x time and disable weapons; the timer label is refreshed last.
	/// </summary>
	void Update()
	{
		if (GetPlayersCount() == 1)
		{
			bool playerDead = players[0].GetComponent<vCharacter>().currentHealth == 0;

			if (playerDead&&!ExitPanel.activeSelf)
			{
				print("---------------------->>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> GameOver <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<----------------------");
				currentWave = 0;
				kills = 0;
				ExitPanel.SetActive(true);

			}

		}



		if (Input.GetKeyDown(KeyCode.O))
		{
			players[0].GetComponent<Animator>().SetTrigger("wakeup");
		}
		if (Input.GetKeyDown(KeyCode.I))
		{
			Inventory.Instance.Show();
		}
		if (Input.GetKeyDown(KeyCode.M))
		{
			// Switches between normal speed and 4x; any scale other than 1, including 0 while
			// paused, goes back to 1.
			Time.timeScale = Time.timeScale == 1 ? 4 : 1;
		}
		if (Input.GetKeyDown(KeyCode.K))
		{
			players[0].GetComponent<vMeleeManager>().SetWeaponsEnabled(false);
		}
		Timer.instance.ShowTime(timeLabel);

	}

	/// <summary>
	/// Counts active playable companions from slot 1 upward; getNotHiredCount uses the opposite
	/// test, so the two counts add up to companions.Count - 1.
	/// </summary>
	int getHiredCount()
	{
		int count = 0;
		for (int i = 1; i < companions.Count; i++)
		{
			if (companions[i].activeInHierarchy && companions[i].GetComponent<v_AICompanion>().playable)
			{
				count++;
			}
		}
		return count;
	}

	int getNotHiredCount()
	{
		int count = 0;
		for (int i = 1; i < companions.Count; i++)
		{
			if (!companions[i].activeInHierarchy || !companions[i].GetComponent<v_AICompanion>().playable)
			{
				count++;
			}
		}
		return count;
	}
	#region Waves

	/// <summary>
	/// Switching to manual after a finished wave stops the timer and opens the store; switching
	/// mid-wave keeps the timer running and hides the next-wave button, so the current wave plays
	/// out. Switching to auto hides the button and starts the next wave at once if no wave is
	/// running.
	/// </summary>
	public void WaveTypeButton()
	{
		if (isAutoWave)
		{
			isAutoWave = false;
			if (waveFinished)
			{
				Timer.instance.StopTimer();

				StartCoroutine(ShowCompanionsStore());
			}
			else
			{
				Timer.instance.StartTimer();
				nextWaveButton.gameObject.SetActive(false);
			}

			waveTypeButtonLabel.text = "MANUAL WAVE";
		}
		else
		{
			isAutoWave = true;
			nextWaveButton.gameObject.SetActive(false);
			if (waveFinished)
				NextWave();
			waveTypeButtonLabel.text = "AUTO WAVE";
		}
	}

	public void NextWaveButton()
	{
		nextWaveButton.gameObject.SetActive(false);
		NextWave();
		Timer.instance.StartTimer();
	}

	/// <summary>
	/// Raises the stored wave number (which saves and reports it), turns weapons on after 0.3
	/// seconds, restarts the timer and starts spawning.
	/// </summary>
	void NextWave()
	{
		rewardAdButton.SetActive(false);
		waveFinished = false;
		currentWave++;
		waveLabel.text = "WAVE: " + currentWave;

		SetWeaponsEnabled(true);
		Timer.instance.StartTimer();

		StartCoroutine(CreateWave());
	}

	/// <summary>
	/// Opens all gates and waits 2 seconds, clears the store if the first merchant is still out,
	/// then spawns enemies 2 seconds apart, cycling through enemyPrefabs and picking a random spawn
	/// point for each.
	/// </summary>
	IEnumerator CreateWave()
	{
		SetAllGatesOpened(true);
		yield return new WaitForSeconds(2.0f);
		if (merchants[0].activeInHierarchy)
			yield return StartCoroutine(HideCompanionsStore());

		int currentPoint = Random.Range(0, enemySpawnPoints.Length);
		int currentID = 0;
		spawnedEnemies = 0;
		// Wave 3 spawns 3 enemies, and every wave from 10 onward spawns 10.
		enemiesLeft = Mathf.Min(currentWave, 10);
		for (int i = 0; i < enemiesLeft; i++)
		{
			var enemy = Instantiate(enemyPrefabs[currentID], enemySpawnPoints[currentPoint].position, enemySpawnPoints[currentPoint].rotation);
			// The integer Random.Range(5, 10) returns 5 to 9, so wave 4 gives 100 to 116 health;
			// the 350 cap is reached from wave 30 with the top roll and from wave 54 with the
			// lowest roll.
			float health = 80 + currentWave * Random.Range(5, 10);
			health = Mathf.Min(health, 350);
			enemy.GetComponent<v_AIController>().maxHealth = health;
			enemy.GetComponent<v_AIController>().currentHealth = health;

			// Picks a weapon index from 0 to 7 and a shield index from 0 to 3; AddWeapons skips
			// any index past the end of the prefab arrays.
			AddWeapons(enemy, Random.Range(0, 8), Random.Range(0, 4));
			// Enemies start on the start waypoint area and are counted in by OnEnemyEnterArena.
			enemy.GetComponent<v_AIController>().pathArea = startWaypointArea;
			enemy.GetComponent<vCharacter>().onDead.AddListener(OnEnemyDead);
			AddSpineRoot(enemy);
			spawnedEnemies++;
			currentID++;
			if (currentID >= enemyPrefabs.Length)
				currentID = 0;

			currentPoint = Random.Range(0, enemySpawnPoints.Length);
			yield return new WaitForSeconds(2.0f);
		}
	}

	/// <summary>
	/// Marks the game as over and lowers the wave number by one, which is saved and reported, so
	/// the next NextWave lands on the same number again. It opens the exit gate, sends every active
	/// Enemy-tagged object to the finish waypoint area and recounts spawnedEnemies for
	/// OnEnemyExitArena.
	/// </summary>
	void OnLooseWave()
	{
		isGameOver = true;
		if (currentWave > 0)
			currentWave--;
		waveFinished = true;
		waveLabel.text = "WAVE: " + currentWave;
		SetGatesOpened(gates.Length - 1, true);
		spawnedEnemies = 0;
		var enemies = GameObject.FindGameObjectsWithTag("Enemy");
		foreach (var enemy in enemies)
		{
			if (enemy.activeInHierarchy)
			{
				spawnedEnemies++;
				enemy.GetComponent<v_AIController>().pathArea = finishWaypointArea;
				enemy.GetComponent<v_AIController>().currentState = v_AIMotor.AIStates.PatrolWaypoints;
				Debug.Log("LOOSE");
			}
		}
		print("********************************************************************--0");
		AdController.Instance.ShowInterstitial(2);
	}

	public bool IsGameOver()
	{
		return isGameOver;
	}

	void SetAllGatesOpened(bool opened)
	{
		for (int i = 0; i < gates.Length; i++)
		{
			gates[i].SetTrigger(opened ? "open" : "close");
		}
	}

	void SetGatesOpened(int id, bool opened)
	{
		gates[id].SetTrigger(opened ? "open" : "close");
	}

	/// <summary>
	/// Each enemy entering while spawnedEnemies is above zero becomes aggressive and lowers the
	/// count; the gates close when the count reaches 0, and later calls do nothing.
	/// </summary>
	public void OnEnemyEnterArena(v_AIController enemy)
	{
		if (spawnedEnemies == 0)
			return;
		enemy.agressiveAtFirstSight = true;
		spawnedEnemies--;
		if (spawnedEnemies == 0)
			SetAllGatesOpened(false);
	}

	/// <summary>
	/// After a lost wave, each leaving enemy is destroyed and counted down. When the count reaches
	/// 0 or no Enemy-tagged object remains, the exit gate closes, the game-over and auto-wave flags
	/// clear, the default player is told to wake up and the store opens.
	/// </summary>
	public void OnEnemyExitArena(v_AIController enemy)
	{
		Debug.Log("Spawned: " + spawnedEnemies);
		if (spawnedEnemies == 0)
			return;
		spawnedEnemies--;
		Destroy(enemy.gameObject);
		Debug.Log("Spawned2: " + spawnedEnemies + " " + GameObject.FindGameObjectsWithTag("Enemy").Length);
		// Destroy takes effect at the end of the frame, so this tag search still counts the enemy
		// removed just above.
		if (spawnedEnemies == 0 || GameObject.FindGameObjectsWithTag("Enemy").Length == 0)
		{
			SetGatesOpened(gates.Length - 1, false);
			isAutoWave = false;
			isGameOver = false;
			players[0].GetComponent<Animator>().SetTrigger("wakeup");
			Timer.instance.StopTimer();
			StartCoroutine(ShowCompanionsStore());
		}
	}

	/// <summary>
	/// Handles the death of any character hooked up in LoadPlayer or LoadCompanion. A Player-tagged
	/// death marks the current slot's companion form unplayable and moves control on. Any other
	/// death lowers spirit by 5, makes a non-main companion unplayable and hides the body after 3
	/// seconds. In both cases the hired flag for the character's ID is cleared.
	/// </summary>
	void OnPlayerDead(GameObject target)
	{
		DropWeapons(target);

		if (target.tag == "Player")
		{
			if (currentPlayer > 0)
			{
				// The companion is switched on, updated and switched off again, so it ends up
				// inactive either way.
				companions[currentPlayer].SetActive(true);
				companions[currentPlayer].GetComponent<v_AICompanion>().playable = false;
				companions[currentPlayer].SetActive(false);
			}
			ChangeCurrentPlayer(true);
		}
		else
		{
			playerSpirit = Mathf.Max(0, playerSpirit - playerSpiritDecrement);
			players[currentPlayer].GetComponent<vCharacter>().currentSpirit = playerSpirit;

			if (!target.GetComponent<v_AICompanion>().isMainCharacter)
				target.GetComponent<v_AICompanion>().playable = false;
			target.GetComponent<v_AICompanion>().OnCompanionDead();
			StartCoroutine(DeactivateAfterSeconds(target, 3.0f));
		}

		Preferences.SetBool("companion_hired" + target.GetComponentInParent<CharSettings>().characterID, false);

	}

	/// <summary>
	/// When the right hand holds a bow, the left hand is not dropped on its own; SetWeapons puts a
	/// bow into both hand slots.
	/// </summary>
	void DropWeapons(GameObject player)
	{
		var rw=player.GetComponent<vMeleeManager>().rightWeapon;
		var lw=player.GetComponent<vMeleeManager>().leftWeapon;
		bool archer=rw!=null && rw.isBow;
		// left weapon drop
		if (!archer && lw)
		{
			lw.GetComponentInChildren<vCollectableStandalone>().DropWeapon(player);
		}
		// right weapon drop
		if (rw)
		{
			rw.GetComponentInChildren<vCollectableStandalone>().DropWeapon(player);
		}
	}

	IEnumerator DeactivateAfterSeconds(GameObject go, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		go.SetActive(false);
	}

	/// <summary>
	/// During a lost wave, a death counts only as an exit. Otherwise enemiesLeft drops and the wave
	/// finishes at 0, weapons drop, the body is destroyed after 3 seconds, the kill total is saved
	/// and reported, and spirit rises by 1 up to a maximum of 100.
	/// </summary>
	void OnEnemyDead(GameObject target)
	{
		if (isGameOver)
		{
			OnEnemyExitArena(target.GetComponent<v_AIController>());

			return;
		}

		enemiesLeft--;
		if (enemiesLeft <= 0)
		{
			OnWaveFinished();
		}
		DropWeapons(target);
		Destroy(target, 3.0f);

		kills++;
		killLabel.text = "KILL: " + kills;

		playerSpirit = Mathf.Min(100, playerSpirit + playerSpiritIncrement);
		players[currentPlayer].GetComponent<vCharacter>().currentSpirit = playerSpirit;
	}

	public void OnWaveFinished()
	{
		waveFinished = true;
		Timer.instance.StopTimer();
		Banker.Instance.PayCreditFee();
		SetWeaponsEnabled(false);
		// The reward starts at 100 gold and grows by 50 per wave: wave 1 pays 100 and wave 5 pays
		// 300.
		int wealth = 100 + (currentWave - 1) * 50;
		earnedText.text = "REWARD: " + wealth + " GOLD";
		PlayerWallet.instance.Receive(wealth);
		FadeIn(completePanel, 0.25f);
		print("********************************************************************--1");
		AdController.Instance.ShowInterstitial(3);
		AdController.Instance.Reset();
	}
	public void StartNextWave()
	{
		FadeOut(completePanel, 0.25f);
		NextWave();
	}

	/// <summary>
	/// Control is returned to slot 0 before the store opens, so the store sequence runs with the
	/// default player in control.
	/// </summary>
	public void GoToMarket()
	{
		FadeOut(completePanel, 0.25f);
		ChangeToDefaultPlayer();
		StartCoroutine(ShowCompanionsStore());
		rewardAdButton.SetActive(true);
	}

	/// <summary>
	/// Fades out the HUD and controls, waits 2 seconds, writes the final wave, kills and time into
	/// the game-over panel's child labels, then fades the panel in.
	/// </summary>
	IEnumerator OnGameOver()
	{
		FadeOut(hudPanel, 0.25f);
		FadeOut(controlsPanel, 0.25f);
		yield return new WaitForSeconds(2.0f);
		gameOverPanel.transform.Find("waveLabel").GetComponent<Text>().text = "WAVE\n" + currentWave.ToString();
		gameOverPanel.transform.Find("killLabel").GetComponent<Text>().text = "KILL\n" + kills.ToString();
		gameOverPanel.transform.Find("timeLabel").GetComponent<Text>().text = "TIME\n" + Timer.instance.GetFormatTime();
		FadeIn(gameOverPanel, 0.25f);
	}
	#endregion

	/// <summary>
	/// The duration is turned into a rate: 0.25 s gives timeMul 4, so progress goes from 0 to 1 in
	/// a quarter second of unscaled time, and fades still run while time scale is 0.
	/// </summary>
	public void FadeOut(CanvasGroup canvasGroup, float duration = 0.25f, GameObject obj = null)
	{
		StartCoroutine(_FadeOut(canvasGroup, 1.0f / duration, obj));
	}

	IEnumerator _FadeOut(CanvasGroup canvasGroup, float timeMul, GameObject obj)
	{
		float duration = 0;
		// Input is blocked from the first frame of the fade-out; FadeIn turns it back on only
		// after reaching full opacity.
		canvasGroup.blocksRaycasts = false;
		while (duration < 1.0f)
		{
			canvasGroup.alpha = Mathf.Lerp(1, 0, duration);
			duration += Time.unscaledDeltaTime * timeMul;
			yield return null;
		}
		canvasGroup.alpha = 0;
		if (obj != null)
			obj.SetActive(false);
	}

	void FadeIn(CanvasGroup canvasGroup, float duration = 0.25f, GameObject obj = null)
	{
		StartCoroutine(_FadeIn(canvasGroup, 1.0f / duration, obj));
	}

	IEnumerator _FadeIn(CanvasGroup canvasGroup, float timeMul, GameObject obj)
	{
		if (obj != null)
			obj.SetActive(true);
		float duration = 0;
		while (duration < 1.0f)
		{
			canvasGroup.alpha = Mathf.Lerp(0, 1, duration);
			duration += Time.unscaledDeltaTime * timeMul;
			yield return null;
		}
		canvasGroup.alpha = 1;
		canvasGroup.blocksRaycasts = true;
	}

	public void RestartGame()
	{
		Scene scene = SceneManager.GetActiveScene();
		SceneManager.LoadScene(scene.buildIndex);
	}
	public void ExitGame()
	{
		// Time scale is reset to 1 before saving and loading scene 0, because pausing or the M key
		// can leave it at 0 or 4.
		Time.timeScale = 1.0f;
		SaveGame();
		SceneManager.LoadScene(0);
	}

	#region Control Panel
	/// <summary>
	/// Pausing blocks HUD and control input, shows the pause panel, freezes time and requests an
	/// interstitial ad; resuming reverses the panels and time scale, then starts EnableAI.
	/// </summary>
	public void SetPaused(bool paused)
	{
		if (paused)
		{
			controlsPanel.blocksRaycasts = false;
			hudPanel.blocksRaycasts = false;
			pausePanel.gameObject.SetActive(true);

			// Agents are switched off before time is frozen. Resuming switches them and the AI
			// animators back on after a 0.2 second delay.
			NavMeshAgent[] agents = FindObjectsOfType<NavMeshAgent>();
			foreach (var a in agents)
			{
				a.enabled = false;
			}
			Time.timeScale = 0.0f;
			print("********************************************************************--3");
			AdController.Instance.ShowInterstitial(5);
		}
		else
		{
			controlsPanel.blocksRaycasts = true;
			hudPanel.blocksRaycasts = true;
			pausePanel.gameObject.SetActive(false);
			Time.timeScale = 1.0f;
			StartCoroutine(EnableAI());
		}
	}

	/// <summary>
	/// WaitForSeconds runs on scaled time, so the 0.2 seconds only start counting after SetPaused
	/// has set the time scale back to 1.
	/// </summary>
	IEnumerator EnableAI()
	{
		yield return new WaitForSeconds(0.2f);
		foreach (var a in FindObjectsOfType<NavMeshAgent>())
		{
			a.enabled = true;
		}
		v_AIAnimator[] aias = FindObjectsOfType<v_AIAnimator>();
		foreach (var a in aias)
		{
			a.enabled = true;
		}
	}
	#endregion

	/// <summary>
	/// Picks random x and z inside the bounds rectangle at the potion's current height, and tries
	/// again until Physics.CheckBox finds a collider inside a box with 1-unit half extents at that
	/// point.
	/// </summary>
	public void SetPotionPosition(Transform potion)
	{
		bool posFound = false;

		float xSize = rightUpperBound.position.x - leftUpperBound.position.x;
		float zSize = rightUpperBound.position.z - rightBottomBound.position.z;
		while (!posFound)
		{
			float x = leftUpperBound.position.x + Random.Range(0f, xSize);
			float z = leftBottomBound.position.z + Random.Range(0f, zSize);
			Vector3 pos = new Vector3(x, potion.position.y, z);
			if (Physics.CheckBox(pos, Vector3.one))
			{
				potion.position = pos;
				posFound = true;
			}
		}
	}

	public GameObject GetCurrentPlayer()
	{
		return players[currentPlayer];
	}

	#region SAVE GAME

	/// <summary>
	/// Saves the last completed wave, which is currentWave - 1 when called mid-wave. For each slot
	/// it saves whichever form is in use, player or playable companion: its health, the prefab
	/// indexes of its held items for AddWeapons, and an increment of the own_weapon counters keyed
	/// by uniqueID. Example: slot 2 holding uniqueID 12 at weaponPrefabs index 3 saves
	/// player_weapon2 = 3 and adds 1 to own_weapon12.
	/// </summary>
	void SaveGame()
	{
		if (waveFinished)
		{
			Preferences.SetInt("wave", currentWave);

		}
		else
		{
			Preferences.SetInt("wave", currentWave - 1);

		}

		Preferences.SetInt("kill", kills);

		Timer.instance.SaveTime();

		for (int i = 0; i < players.Count; i++)
		{
			if (players[i].activeInHierarchy)
			{
				var mm = players[i].GetComponent<vMeleeManager>();
				var wid = mm.rightWeapon != null ? mm.rightWeapon.uniqueID : -1;
				var sid = mm.leftWeapon != null ? mm.leftWeapon.uniqueID : -1;
				int weaponCount = Preferences.GetInt("own_weapon" + wid, 0);
				Preferences.SetInt("own_weapon" + wid, weaponCount + 1);
				int shieldCount = Preferences.GetInt("own_weapon" + sid, 0);
				Preferences.SetInt("own_weapon" + sid, shieldCount + 1);

				Preferences.SetFloat("health" + i, players[i].GetComponent<vCharacter>().currentHealth);
				Preferences.SetInt("player_weapon" + i, getWeaponIndex(wid));
				Preferences.SetInt("player_shield" + i, getShieldIndex(sid));
			}
			else if (companions[i].activeInHierarchy && companions[i].GetComponent<v_AICompanion>().playable)
			{
				var mm = companions[i].GetComponent<vMeleeManager>();
				var wid = mm.rightWeapon != null ? mm.rightWeapon.uniqueID : -1;
				var sid = mm.leftWeapon != null ? mm.leftWeapon.uniqueID : -1;
				int weaponCount = Preferences.GetInt("own_weapon" + wid, 0);
				Preferences.SetInt("own_weapon" + wid, weaponCount + 1);
				int shieldCount = Preferences.GetInt("own_weapon" + sid, 0);
				Preferences.SetInt("own_weapon" + sid, shieldCount + 1);

				Preferences.SetFloat("health" + i, companions[i].GetComponent<vCharacter>().currentHealth);
				Preferences.SetInt("player_weapon" + i, getWeaponIndex(wid));
				Preferences.SetInt("player_shield" + i, getShieldIndex(sid));

			}
		}


	}
	#endregion


	public bool isWaveFinished()
	{
		return waveFinished;
	}


	/// <summary>
	/// Reports unarmed at any time between waves, whatever is held, and otherwise only when both
	/// hands are empty.
	/// </summary>
	public bool isPlayerUnarmed(vMeleeManager mm)
	{
		return waveFinished || (mm.rightWeapon == null && mm.leftWeapon == null);
	}

	public void SetRewardedPanelVisible(bool isVisible)
	{
		if (isVisible)
			FadeIn(rewardPanel);
		else
			FadeOut(rewardPanel);
	}

	#region Buy Gold
	/// <summary>
	/// Each buy button passes straight to the purchaser's matching consumable; the prices shown
	/// beside the buttons come from Start.
	/// </summary>
	public void _500GoldPurchase()
	{
		CompleteProject.Purchaser.instance.BuyConsumable_500();

	}
	public void _1000GoldPurchase()
	{
		CompleteProject.Purchaser.instance.BuyConsumable_1000();

	}
	public void _2000GoldPurchase()
	{
		CompleteProject.Purchaser.instance.BuyConsumable_2000();

	}
	public void _5000GoldPurchase()
	{
		CompleteProject.Purchaser.instance.BuyConsumable_5000();

	}
	public void _10000GoldPurchase()
	{
		CompleteProject.Purchaser.instance.BuyConsumable_10000();

	}
	#endregion

}
