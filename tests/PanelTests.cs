/*
 * Drives the arena's panels by clicking named buttons and pressing keys, then checks labels,
 * window visibility, time scale and saved preferences. The covered panels are the joystick mode,
 * pause and resume, and exit and restart with the save. Gold packs, the bank's loan and repayment
 * windows, the per-wave loan fee, the inventory, debug keys, the reward panel and the frame-rate
 * label are covered too. Windows fade, so most clicks are followed by half a second of Run before
 * visibility or alpha is checked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Invector;
using Invector.CharacterController;
using Xunit;

public class PanelTests : ArenaTest
{
    [Fact]
    public void JoystickModeSwitchesBetweenMoveAndRotate()
    {
        Load();
        Run(1);
        // Lock-on is turned on first so the test can see the switch to ROTATE turn it off and hide
        // its button. The second JoyMode click brings the button back but leaves lock-on off.
        Assert.True(Click("LockOn"));
        Assert.True(Click("JoyMode"));
        Assert.Equal("ROTATE", Game.joyModeLabel.text);
        Assert.False(Object.FindObjectOfType<InvectorJoystick>().moveMode);
        Assert.False(Player.GetComponent<vMeleeCombatInput>().lockOn);
        Assert.False(Game.lockOnButton.gameObject.activeSelf);
        Assert.True(Click("JoyMode"));
        Assert.Equal("MOVE", Game.joyModeLabel.text);
        Assert.True(Object.FindObjectOfType<InvectorJoystick>().moveMode);
        Assert.True(Game.lockOnButton.gameObject.activeSelf);
    }

    [Fact]
    public void PauseFreezesTheGameAndResumeGoesOn()
    {
        Load();
        StartWave();
        // While paused, the Bank click is refused and active nav agents are switched off. Three
        // seconds of Run leave the timer label unchanged.
        Assert.True(Click("Pause"));
        Assert.Equal(0, Time.timeScale);
        Assert.True(Game.pausePanel.gameObject.activeSelf);
        Assert.False(Click("Bank"));
        Assert.All(Host.All<NavMeshAgent>().Where(a => a.gameObject.activeInHierarchy), a => Assert.False(a.enabled));
        var time = Label("timeLabel");
        Run(3);
        Assert.Equal(time, Label("timeLabel"));
        // One active animator is switched off on purpose before Resume. The test then expects
        // every active animator enabled, so Resume must enable them rather than restore each
        // earlier state.
        Host.All<v_AIAnimator>().First(a => a.gameObject.activeInHierarchy).enabled = false;
        Assert.True(Click("Resume"));
        Run(1);
        Assert.Equal(1, Time.timeScale);
        Assert.False(Game.pausePanel.gameObject.activeSelf);
        Assert.All(Host.All<v_AIAnimator>().Where(a => a.gameObject.activeInHierarchy), a => Assert.True(a.enabled));
        Assert.All(Host.All<NavMeshAgent>().Where(a => a.gameObject.activeInHierarchy), a => Assert.True(a.enabled));
        Assert.NotEqual(time, Label("timeLabel"));
        Assert.True(Click("Bank"));
    }

    [Fact]
    public void ExitSavesTheGameAndRestartReloadsIt()
    {
        // Slots are 0 at load so the hero starts equipped. Setting them to -1 afterwards proves
        // that Exit writes the equipped items back as 0 rather than leaving the prefs as they
        // were.
        PlayerPrefs.SetInt("player_weapon0", 0);
        PlayerPrefs.SetInt("player_shield0", 0);
        Load();
        PlayerPrefs.SetInt("player_weapon0", -1);
        PlayerPrefs.SetInt("player_shield0", -1);
        StartWave();
        Enemies[0].GetComponent<vCharacter>().TakeDamage(10);
        Player.GetComponent<vCharacter>().TakeDamage(30);
        Click("Pause");
        Assert.True(Click("Exit"));
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0, PlayerPrefs.GetInt("wave"));
        Assert.Equal(1, PlayerPrefs.GetInt("own_weapon1"));
        Assert.Equal(1, PlayerPrefs.GetInt("own_weapon11"));
        // 30 damage from a full 100 is saved as 70, and the saved time must fall between 5.9 and
        // 6.1 s.
        Assert.Equal(70, PlayerPrefs.GetFloat("health0"));
        Assert.Equal(0, PlayerPrefs.GetInt("player_weapon0"));
        Assert.Equal(0, PlayerPrefs.GetInt("player_shield0"));
        var time = PlayerPrefs.GetFloat("time");
        Assert.InRange(time, 5.9f, 6.1f);

        Load();
        Assert.Equal("WAVE: 0", Label("waveLabel"));
        // The label is built by gluing one digit after "00:0", which holds only while the saved
        // time is under 10 s: for example 6.0 gives "TIME: 00:06".
        Assert.Equal("TIME: 00:0" + (int)time, Label("timeLabel"));
        Assert.Equal(1, Hands(Player).rightWeapon.uniqueID);
        Assert.Equal(11, Hands(Player).leftWeapon.uniqueID);
        // Killing the hero brings up the exit panel, whose Restart must build a new game object
        // graph. The restarted hero comes back with the 70 saved at exit.
        Player.GetComponent<vCharacter>().TakeDamage(999);
        Host.Frame();
        var game = Game;
        Assert.True(Click("Restart"));
        Assert.NotSame(game, Game);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Run(1);
        Assert.False(Game.ExitPanel.activeSelf);
        Assert.Equal(70, Health(Player));
    }

    [Fact]
    public void GoldPacksAnswerUnpaidUnlessTheTestPays()
    {
        Load();
        Assert.Equal("0.5 $", Game._500GoldPriceText.text);
        Assert.Equal("10 $", Game._10000GoldPriceText.text);
        // The purchaser answers unpaid by default, so the 500 pack adds nothing. Once answerPaid
        // is set, the 2000 pack adds its full amount.
        Assert.True(Click("Gold500"));
        Assert.Equal(0, Gold);
        CompleteProject.Purchaser.instance.answerPaid = true;
        Assert.True(Click("Gold2000"));
        Assert.Equal(2000, Gold);
    }

    [Fact]
    public void BankLendsOnYesAndReturnsToTheChoiceOnNo()
    {
        Load();
        Assert.True(Click("Bank"));
        Run(0.5f);
        Assert.True(Shown("getWindow"));
        Assert.False(Game.hudPanel.blocksRaycasts);
        // Choosing 500 only opens the confirm window, with a fee of 10% per wave. GetNo hides it
        // again and pays out nothing.
        Assert.True(Click("Get500"));
        Run(0.5f);
        Assert.Equal("GET CREDIT: 500 WITH A 10% FEE PER WAVE?", Label("GetCreditText"));
        Assert.True(Click("GetNo"));
        Run(0.5f);
        Assert.True(Shown("getWindow"));
        Assert.Equal(0, Get<CanvasGroup>("getConfirmWindow").alpha);
        Assert.Equal(0, Gold);
        Click("Get200");
        Run(0.5f);
        // Confirming 200 adds 200 gold, records the loan under has_credit and credit_value, and
        // gives raycasts back to the HUD.
        Assert.True(Click("GetYes"));
        Run(0.5f);
        Assert.Equal(200, Gold);
        Assert.True(Preferences.GetBool("has_credit"));
        Assert.Equal(200, Preferences.GetFloat("credit_value", 0));
        Assert.True(Game.hudPanel.blocksRaycasts);
        Assert.False(Shown("getConfirmWindow"));
    }

    [Fact]
    public void RepaymentOptionsFollowTheBalanceAndCloseTheLoanAtZero()
    {
        Preferences.SetBool("has_credit", true);
        Preferences.SetFloat("credit_value", 200);
        Preferences.SetFloat("gold", 60);
        // With a 200 debt and 60 gold the buttons offer 20, 50, 100 and 200. Only the first two
        // are at most 60 and can be clicked, which is why Return2 is refused.
        Load();
        Click("Bank");
        Run(0.5f);
        Assert.True(Shown("returnWindow"));
        var buttons = Enumerable.Range(0, 4).Select(i => Get<Button>("Return" + i)).ToArray();
        Assert.Equal(new[] { "20", "50", "100", "200" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { true, true, false, false }, buttons.Select(b => b.interactable));
        Assert.False(Click("Return2"));
        Assert.True(Click("Return1"));
        Run(0.5f);
        Assert.Equal("RETURN CREDIT: 50 GOLD?", Label("ReturnCreditText"));
        Assert.True(Click("ReturnNo"));
        Run(0.5f);
        Assert.True(Shown("returnWindow"));
        Click("Return1");
        Run(0.5f);
        // Repaying 50 leaves 150 owed and 10 gold, and the loan stays open.
        Assert.True(Click("ReturnYes"));
        Run(0.5f);
        Assert.Equal(150, Preferences.GetFloat("credit_value", 0));
        Assert.Equal(10, Gold);
        Assert.True(Preferences.GetBool("has_credit"));

        // Gold is now 1000, and the last button shows the 150 still owed instead of 200. Paying it
        // leaves 850, closes the loan and sends Bank back to the get window.
        PlayerWallet.instance.Receive(990);
        Click("Bank");
        Run(0.5f);
        Assert.Equal("150", buttons[3].GetComponentInChildren<Text>().text);
        Click("Return3");
        Run(0.5f);
        Click("ReturnYes");
        Run(0.5f);
        Assert.Equal(850, Gold);
        Assert.False(Preferences.GetBool("has_credit"));
        // The -1 fallback makes the check expect a stored 0 rather than the default.
        Assert.Equal(0, Preferences.GetFloat("credit_value", -1));
        Click("Bank");
        Run(0.5f);
        Assert.True(Shown("getWindow"));
    }

    [Fact]
    public void EachWaveCostsTheLoanFeeWithANotice()
    {
        Preferences.SetBool("has_credit", true);
        Preferences.SetFloat("credit_value", 200);
        Load();
        StartWave();
        KillAll();
        // The fee is 10% of the 200 owed, 20 gold, shown in a notice at full alpha. Five seconds
        // later the notice has faded to 0.
        Assert.Equal(80, Gold);
        Assert.Equal("CREDIT INTEREST PAID: 20 GOLD", Get<CanvasGroup>("notificationWindow").GetComponentInChildren<Text>().text);
        Assert.Equal(1, Get<CanvasGroup>("notificationWindow").alpha);
        Run(5);
        Assert.Equal(0, Get<CanvasGroup>("notificationWindow").alpha);
    }

    [Fact]
    public void InventoryListsOwnedItemsAndShowsAnItem()
    {
        // A count of 0 means not owned, so only the sword (x2) and the shield (x1) are listed.
        PlayerPrefs.SetInt("own_weapon1", 2);
        PlayerPrefs.SetInt("own_weapon11", 1);
        PlayerPrefs.SetInt("own_weapon12", 0);
        Load();
        // Doing the whole round twice checks that reopening the inventory does not duplicate
        // entries and that closing it clears the list.
        for (int i = 0; i < 2; i++)
        {
            Host.Press(KeyCode.I);
            Run(0.5f);
            Assert.True(Shown("inventory"));
            Assert.False(Game.hudPanel.blocksRaycasts);
            Assert.Equal(new[] { "Sword x2", "Shield x1" }, Inventory.Instance.listRoot.GetComponentsInChildren<ItemData>().Select(d => d.GetComponentInChildren<Text>().text));
            Assert.True(Click("Sword"));
            Run(0.5f);
            Assert.True(Shown("itemWindow"));
            Assert.Equal("Sword x2", Label("ItemText"));
            // While the item window is open, the Shield entry does not take the click.
            Assert.False(Click("Shield"));
            Assert.True(Click("ItemClose"));
            Run(0.5f);
            Assert.Equal(0, Get<CanvasGroup>("itemWindow").alpha);
            Assert.True(Click("InventoryClose"));
            Run(0.5f);
            Assert.Empty(Inventory.Instance.listRoot.GetComponentsInChildren<ItemData>());
            Assert.True(Game.hudPanel.blocksRaycasts);
        }
    }

    [Fact]
    public void KeysWakeTheHeroChangeSpeedAndHolster()
    {
        PlayerPrefs.SetInt("player_weapon0", 0);
        Load();
        Player.GetComponent<vCharacter>().TakeDamage(50);
        Run(1);
        // After 50 damage, pressing O and waiting 1.1 s leaves the hero at exactly 1 health.
        Host.Press(KeyCode.O);
        Run(1.1f);
        Assert.Equal(1, Health(Player));
        // M toggles the time scale between 4 and 1.
        Host.Press(KeyCode.M);
        Assert.Equal(4, Time.timeScale);
        Host.Press(KeyCode.M);
        Assert.Equal(1, Time.timeScale);
        Assert.NotEqual(Spine(Player), Hands(Player).rightWeapon.transform.parent);
        // K moves the right-hand weapon under the spine, which the test treats as holstered.
        Host.Press(KeyCode.K);
        Run(1);
        Assert.Equal(Spine(Player), Hands(Player).rightWeapon.transform.parent);
    }

    [Fact]
    public void RewardPanelOpensAndCloses()
    {
        Load();
        Assert.True(Click("RewardAd"));
        Run(0.5f);
        Assert.True(Shown("rewardPanel"));
        Assert.True(Click("RewardClose"));
        Run(0.5f);
        Assert.Equal(0, Get<CanvasGroup>("rewardPanel").alpha);
        Assert.False(Get<CanvasGroup>("rewardPanel").blocksRaycasts);
    }

    [Fact]
    public void FpsTextShowsTheFrameRate()
    {
        Load();
        Run(1);
        // After one second the label reads the rate with two decimals and an FPS suffix.
        Assert.Equal("50.00 FPS", Label("fps"));
    }
}
