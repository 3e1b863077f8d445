// The arena scene (build index 1), built in code as Unity would load it from the scene file: blank
// placeholders for the art, the scripts of src/ with their references, and the buttons' wiring.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using Invector;
using Invector.CharacterController;

public static class Arena
{
    /// <summary>
    /// Creates the whole scene in one call and gives every script its references by assigning
    /// fields directly; gm, banker and hudController must exist before the buttons that bind their
    /// methods are made.
    /// </summary>
    public static void Build()
    {
        // One Systems object carries all scene-wide scripts; only GameManager, vHUDController and
        // Banker are kept in locals, since their fields and methods are wired below.
        var systems = Obj("Systems");
        var gm = systems.AddComponent<GameManager>();
        systems.AddComponent<PlayerWallet>();
        systems.AddComponent<Timer>();
        systems.AddComponent<AdController>();
        systems.AddComponent<CompleteProject.Purchaser>();
        systems.AddComponent<InvectorJoystick>();
        systems.AddComponent<vThirdPersonCamera>();
        var hudController = systems.AddComponent<vHUDController>();
        var banker = systems.AddComponent<Banker>();

        // UI
        var canvas = Obj("Canvas").transform;
        var hud = Panel("hudPanel", canvas, true).transform;
        // The HUD's own CanvasGroup is stored, and Status compares against this object to print
        // the HUD by name alone.
        gm.hudPanel = hud.GetComponent<CanvasGroup>();
        gm.waveLabel = Label("waveLabel", hud);
        gm.killLabel = Label("killLabel", hud);
        gm.timeLabel = Label("timeLabel", hud);
        gm.hiredText = Label("hiredText", hud);
        gm.notHiredText = Label("notHiredText", hud);
        hudController.healthText = Label("healthText", hud);
        Label("fps", hud).gameObject.AddComponent<HUDFPS>();
        gm.nextWaveButton = Btn("NextWave", hud, gm.NextWaveButton);
        // GetComponentInChildren reaches the "Text" child that Btn made, so gm gets the label
        // rather than the button, and its first wording, the button name, is replaced.
        gm.waveTypeButtonLabel = Btn("WaveType", hud, gm.WaveTypeButton).GetComponentInChildren<Text>();
        gm.waveTypeButtonLabel.text = "MANUAL WAVE";
        Btn("Pause", hud, () => gm.SetPaused(true));
        Btn("Bank", hud, banker.ShowCurrentUI);
        Btn("SwitchPlayer", hud, () => gm.ChangeCurrentPlayer(false));
        Btn("Hero", hud, gm.ChangeToDefaultPlayer);
        gm.rewardAdButton = Btn("RewardAd", hud, () => gm.SetRewardedPanelVisible(true)).gameObject;
        gm._500GoldPriceText = Btn("Gold500", hud, gm._500GoldPurchase).GetComponentInChildren<Text>();
        gm._1000GoldPriceText = Btn("Gold1000", hud, gm._1000GoldPurchase).GetComponentInChildren<Text>();
        gm._2000GoldPriceText = Btn("Gold2000", hud, gm._2000GoldPurchase).GetComponentInChildren<Text>();
        gm._5000GoldPriceText = Btn("Gold5000", hud, gm._5000GoldPurchase).GetComponentInChildren<Text>();
        gm._10000GoldPriceText = Btn("Gold10000", hud, gm._10000GoldPurchase).GetComponentInChildren<Text>();

        gm.controlsPanel = Panel("controlsPanel", canvas, true);
        var controls = gm.controlsPanel.transform;
        gm.joyModeLabel = Btn("JoyMode", controls, gm.ChangeJoystickMode).GetComponentInChildren<Text>();
        gm.joyModeLabel.text = "MOVE";
        // The controller is looked up when the button is clicked, not while building; Unity's
        // FindObjectOfType skips inactive objects, such as the prefab copies made under Prefabs
        // below.
        gm.lockOnButton = Btn("LockOn", controls, () => Object.FindObjectOfType<vMeleeCombatInput>().lockOn = true);
        hudController.attackButton = Btn("Attack", controls, null);
        hudController.attackButton.gameObject.SetActive(false);

        gm.pausePanel = Panel("pausePanel", canvas, true);
        // Unlike the alpha-hidden panels, the pause panel is built visible and then deactivated,
        // so SetActive alone shows it; Status needs both activeInHierarchy and an alpha above 0.
        gm.pausePanel.gameObject.SetActive(false);
        Btn("Resume", gm.pausePanel.transform, () => gm.SetPaused(false));
        Btn("Exit", gm.pausePanel.transform, gm.ExitGame);
        gm.ExitPanel = Panel("ExitPanel", canvas, true).gameObject;
        gm.ExitPanel.SetActive(false);
        Btn("Restart", gm.ExitPanel.transform, gm.RestartGame);
        Btn("Exit", gm.ExitPanel.transform, gm.ExitGame);
        // Hidden panels like this one stay active with alpha 0 and blocksRaycasts false, so
        // showing them means raising alpha, not activating them.
        gm.completePanel = Panel("completePanel", canvas, false);
        gm.earnedText = Label("earnedText", gm.completePanel.transform);
        Btn("StartNextWave", gm.completePanel.transform, gm.StartNextWave);
        Btn("GoToMarket", gm.completePanel.transform, gm.GoToMarket);
        gm.rewardPanel = Panel("rewardPanel", canvas, false);
        Btn("RewardClose", gm.rewardPanel.transform, () => gm.SetRewardedPanelVisible(false));
        gm.gameOverPanel = Panel("gameOverPanel", canvas, false);
        Label("waveLabel", gm.gameOverPanel.transform);
        Label("killLabel", gm.gameOverPanel.transform);
        Label("timeLabel", gm.gameOverPanel.transform);

        banker.getWindow = Panel("getWindow", canvas, false);
        // Each foreach pass has its own amount variable, so the three buttons call
        // RequestCreditButton with 200, 500 and 1000, rather than all of them with the last value.
        foreach (var amount in new[] { 200, 500, 1000 })
            Btn("Get" + amount, banker.getWindow.transform, () => banker.RequestCreditButton(amount));
        Btn("GetClose", banker.getWindow.transform, banker.HideGetCreditWindow);
        banker.getConfirmWindow = Panel("getConfirmWindow", canvas, false);
        Label("GetCreditText", banker.getConfirmWindow.transform);
        Btn("GetYes", banker.getConfirmWindow.transform, banker.GetCreditConfirmButtonYes);
        Btn("GetNo", banker.getConfirmWindow.transform, banker.GetCreditConfirmButtonNo);
        banker.returnWindow = Panel("returnWindow", canvas, false);
        // ToArray runs the Select at once and makes Return0 to Return3; each lambda captures its
        // own i, so Return2 opens the confirm window for index 2.
        banker.returnCreditButtons = Enumerable.Range(0, 4)
            .Select(i => Btn("Return" + i, banker.returnWindow.transform, () => banker.ShowReturnCreditConfirmWindow(i))).ToArray();
        Btn("ReturnClose", banker.returnWindow.transform, banker.HideReturnCreditWindow);
        banker.returnConfirmWindow = Panel("returnConfirmWindow", canvas, false);
        Label("ReturnCreditText", banker.returnConfirmWindow.transform);
        Btn("ReturnYes", banker.returnConfirmWindow.transform, banker.ReturnCreditConfirmButtonYes);
        Btn("ReturnNo", banker.returnConfirmWindow.transform, banker.ReturnCreditConfirmButtonNo);
        banker.notificationWindow = Panel("notificationWindow", canvas, false);
        Label("Text", banker.notificationWindow.transform);

        var inventoryPanel = Panel("inventory", canvas, false);
        // Inventory lives on its own panel's object, while its item window is a separate panel
        // directly under the canvas.
        var inventory = inventoryPanel.gameObject.AddComponent<Inventory>();
        inventory.listRoot = Obj("listRoot", inventoryPanel.transform).transform;
        Btn("InventoryClose", inventoryPanel.transform, inventory.Hide);
        inventory.itemWindow = Panel("itemWindow", canvas, false);
        Label("ItemText", inventory.itemWindow.transform);
        Btn("ItemClose", inventory.itemWindow.transform, inventory.HideItemWindow);

        // World
        gm.gates = new[] { Gate("Entrance0", false, -5), Gate("Entrance1", false, 5), Gate("Exit", true, 0) };
        gm.playerSpawnPoints = new[] { Obj("PlayerSpawn").transform };
        // Enemy spawns sit at z 15, beyond the gates, at x -5 and 5, in line with the two
        // entrances.
        gm.enemySpawnPoints = new[] { Obj("EnemySpawn0", null, -5, 15).transform, Obj("EnemySpawn1", null, 5, 15).transform };
        gm.companionStorePoints = new[] { Obj("StorePoint1", null, 3, 5).transform };
        gm.companionHiredPoints = new[] { Obj("HiredPoint1", null, -3, -3).transform };
        gm.merchantPoints = new[] { Obj("MerchantPoint0", null, -6, 6).transform, Obj("MerchantPoint1", null, 6, 6).transform };
        gm.startWaypointArea = Obj("StartArea").AddComponent<vWaypointArea>();
        gm.finishWaypointArea = Obj("FinishArea").AddComponent<vWaypointArea>();
        gm.leftUpperBound = Obj("LeftUpperBound", null, -10, 10).transform;
        gm.rightUpperBound = Obj("RightUpperBound", null, 10, 10).transform;
        gm.leftBottomBound = Obj("LeftBottomBound", null, -10, -10).transform;
        gm.rightBottomBound = Obj("RightBottomBound", null, 10, -10).transform;
        // A 20 by 20 box centred on the origin has a half-size of 10, so it ends exactly at the
        // four bounds set above, (±10, 0, ±10).
        Obj("Floor").AddComponent<BoxCollider>().size = new Vector3(20, 0.2f, 20);
        var trap = Obj("Trap", null, 0, -6);
        trap.AddComponent<BoxCollider>();
        // The spikes are a child of the trap with their own Animation, and TrapTrigger is given
        // their GameObject, not the Animation.
        trap.AddComponent<TrapTrigger>().spikes = Obj("Spikes", trap.transform).AddComponent<Animation>().gameObject;
        var saw = Obj("Saw", null, 6, -6);
        saw.AddComponent<Animation>();
        saw.AddComponent<TrapAnimationStarter>().animationName = "saw";

        // Prefabs, kept under an inactive root
        var prefabs = Obj("Prefabs").transform;
        // Deactivating the root makes every prefab below inactive in hierarchy, so Program's
        // active-only lookups never count them and Unity's searches for active objects skip them.
        prefabs.gameObject.SetActive(false);
        var item = Btn("ItemButton", prefabs, null);
        item.gameObject.AddComponent<ItemData>();
        inventory.buttonPrefab = item.gameObject;
        gm.playerPrefabs = new[] { Player("Hero", prefabs), Player("Knight", prefabs) };
        // The companion prices are 0 and 200, in the same order as the player prefabs Hero and
        // Knight.
        gm.companionPrefabs = new[] { Companion("HeroAI", 0, prefabs), Companion("KnightAI", 200, prefabs) };
        gm.companionPrefabs[0].GetComponent<v_AICompanion>().playable = true;
        // HeroAI is both playable and the main character; Status lists as hired only playable
        // companions that are not the main character.
        gm.companionPrefabs[0].GetComponent<v_AICompanion>().isMainCharacter = true;
        // Merchants use the companion AI and no tag, but they are made with AI rather than
        // Companion, so they get no price and no NPCAction hire trigger.
        gm.merchantPrefabs = new[] { AI<v_AICompanion>("Smith", "Untagged", prefabs).gameObject, AI<v_AICompanion>("Trader", "Untagged", prefabs).gameObject };
        // The Enemy tag is what Program counts, hits and walks through the gates.
        gm.enemyPrefabs = new[] { AI<v_AIController>("Orc", "Enemy", prefabs).gameObject, AI<v_AIController>("Skeleton", "Enemy", prefabs).gameObject };
        var weapons = new List<GameObject>();
        // Seven melee weapons take their names from the CustomWeapon.WeaponType values 0 to 6 and
        // the uniqueIDs 1 to 7; only the Spear index is TwoHanded. An int with no named member
        // would print as its digits.
        for (int i = 0; i < 7; i++)
            weapons.Add(Weapon<vMeleeWeapon>(((CustomWeapon.WeaponType)i).ToString(), i + 1,
                i == (int)CustomWeapon.WeaponType.Spear ? vMeleeWeapon.MeleeType.TwoHanded : vMeleeWeapon.MeleeType.OneHanded, prefabs).gameObject);
        // The bow is a vBowWeapon with uniqueID 8, and its arrow and quiver sit under the inactive
        // prefab root like the rest.
        var bow = Weapon<vBowWeapon>("Bow", 8, vMeleeWeapon.MeleeType.TwoHanded, prefabs);
        bow.isBow = true;
        bow.ignoreTags = new List<string>();
        bow.arrowPoint = Obj("ArrowPoint", bow.transform, 0, 1).transform;
        bow.quiverPrefab = Obj("Quiver", prefabs);
        bow.arrowPrefab = Obj("Arrow", prefabs);
        bow.arrowPrefab.AddComponent<vProjectileControl>();
        bow.arrowPrefab.AddComponent<Rigidbody>();
        bow.arrowPrefab.AddComponent<SphereCollider>();
        weapons.Add(bow.gameObject);
        gm.weaponPrefabs = weapons.ToArray();
        // Select's index gives the shields uniqueIDs in list order: Shield 11, Buckler 12,
        // KiteShield 13, TowerShield 14.
        gm.shieldPrefabs = new[] { "Shield", "Buckler", "KiteShield", "TowerShield" }
            .Select((name, i) => Weapon<vMeleeWeapon>(name, 11 + i, vMeleeWeapon.MeleeType.Shield, prefabs).gameObject).ToArray();
    }

    /// <summary>
    /// Positions are local to the parent and always at height 0; localPosition is set after
    /// SetParent, so the result is (x, 0, z) whatever the parent's own position.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, float x = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, 0, z);
        return go;
    }

    static Text Label(string name, Transform parent) => Obj(name, parent).AddComponent<Text>();

    /// <summary>
    /// Panels are never deactivated here: hidden means alpha 0 with blocksRaycasts false, and shown
    /// means alpha 1 with blocksRaycasts true.
    /// </summary>
    static CanvasGroup Panel(string name, Transform parent, bool shown)
    {
        var group = Obj(name, parent).AddComponent<CanvasGroup>();
        group.alpha = shown ? 1 : 0;
        group.blocksRaycasts = shown;
        return group;
    }

    /// <summary>
    /// Every button gets a child label named Text that holds the button's own name, so the word
    /// typed in Program's click command is also the word Status prints; a null action leaves
    /// onClick empty.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction action)
    {
        var button = Obj(name, parent).AddComponent<Button>();
        if (action != null)
            button.onClick.AddListener(action);
        Label("Text", button.transform).text = name;
        return button;
    }

    static Animator Gate(string name, bool exit, float x)
    {
        var gate = Obj(name, null, x, 12).AddComponent<Animator>();
        // The arguments line up with the stub Animator's State fields (parameter, value,
        // behaviour, length), so open and close each last one second and carry no behaviour;
        // Program prints close for a gate with no last state yet.
        Host.State(gate, "open", 0, null, 1);
        Host.State(gate, "close", 0, null, 1);
        // The trigger child carries ArenaGate, not the animated gate, so Program's enter and leave
        // touch enemies with this child.
        var trigger = Obj("Trigger", gate.transform);
        trigger.AddComponent<BoxCollider>();
        trigger.AddComponent<ArenaGate>().exit = exit;
        return gate;
    }

    static T Weapon<T>(string name, int id, vMeleeWeapon.MeleeType type, Transform prefabs) where T : vMeleeWeapon, new()
    {
        // Each weapon gets a Rigidbody, a BoxCollider and a Pickup child; Program's names for
        // weapons on the ground resolve to that Pickup, which holds the vCollectableStandalone.
        var weapon = Obj(name, prefabs).AddComponent<T>();
        weapon.uniqueID = id;
        weapon.meleeType = type;
        weapon.gameObject.AddComponent<Rigidbody>();
        weapon.gameObject.AddComponent<BoxCollider>();
        var pickup = Obj("Pickup", weapon.transform);
        pickup.AddComponent<vCollectableStandalone>();
        pickup.AddComponent<SphereCollider>();
        return weapon;
    }

    // A character with its hands, spine, collider and an animator playing the weapon and wake-up states.
    static GameObject Character(string name, string tag, Transform prefabs)
    {
        var body = Obj(name, prefabs);
        body.tag = tag;
        body.AddComponent<SphereCollider>();
        body.AddComponent<vMeleeManager>();
        var hands = body.AddComponent<vCollectMeleeControl>();
        // The third argument of Obj is x, so the hands sit 0.3 to either side of the body's
        // centre.
        hands.rightHandler.defaultHandler = Obj("RightHand", body.transform, 0.3f).transform;
        hands.leftHandler.defaultHandler = Obj("LeftHand", body.transform, -0.3f).transform;
        // Status lists as hanging on the spine those direct children that carry no vMeleeWeapon.
        Obj("Spine", body.transform).AddComponent<SpineObject>();
        var animator = body.AddComponent<Animator>();
        // Parameter values 1 to 5 map to the weapon types with values 0 to 4, for hide and show
        // alike; for example, hide_weapon set to 3 selects type 2.
        for (int i = 1; i <= 5; i++)
        {
            Host.State(animator, "hide_weapon", i, new HideWeaponState { weaponType = (HideWeaponState.WeaponType)(i - 1) }, 1);
            Host.State(animator, "show_weapon", i, new ShowWeaponState { weaponType = (ShowWeaponState.WeaponType)(i - 1) }, 1);
        }
        // pick_up shares one parameter among four behaviours, told apart by value: 1 picks up a
        // weapon, 3 throws a weapon, 4 throws a shield and 5 picks up a potion.
        Host.State(animator, "pick_up", 1, new PickUpState { objectType = PickUpState.ObjectType.Weapon }, 1);
        Host.State(animator, "pick_up", 5, new PickUpState { objectType = PickUpState.ObjectType.Potion }, 1);
        Host.State(animator, "pick_up", 3, new ThrowWeaponState { objectType = ThrowWeaponState.ObjectType.Weapon }, 1);
        Host.State(animator, "pick_up", 4, new ThrowWeaponState { objectType = ThrowWeaponState.ObjectType.Shield }, 1);
        // In the stub Animator an integer that was never set matches no value, so wakeup 0 is
        // entered only after wakeup is set to 0 or fired as a trigger, as "anim hero wakeup" does.
        Host.State(animator, "wakeup", 0, new WakeUpState(), 1);
        return body;
    }

    static GameObject Player(string name, Transform prefabs)
    {
        var player = Character(name, "Player", prefabs);
        player.AddComponent<vThirdPersonController>();
        player.AddComponent<vMeleeCombatInput>();
        return player;
    }

    static T AI<T>(string name, string tag, Transform prefabs) where T : v_AIController, new()
    {
        // Returns the AI component rather than the GameObject, so callers can set its fields; T is
        // added last, after the agent and the AI animator.
        var body = Character(name, tag, prefabs);
        body.AddComponent<NavMeshAgent>();
        body.AddComponent<v_AIAnimator>();
        return body.AddComponent<T>();
    }

    // An AI body of a player pair, with the hire trigger under it.
    static GameObject Companion(string name, int price, Transform prefabs)
    {
        var companion = AI<v_AICompanion>(name, "Untagged", prefabs);
        companion.price = price;
        // The hire trigger is a child with its own sphere collider; Program's touch redirects to
        // it while that collider is enabled.
        var hire = Obj("NPCAction", companion.transform);
        hire.AddComponent<SphereCollider>();
        hire.AddComponent<NPCAction>();
        return companion.gameObject;
    }
}
