/*
 * Tests for the arena's wave cycle, all built on ArenaTest helpers. Each test seeds PlayerPrefs,
 * calls Load, then moves the scene forward with Run, StartWave or Host.Frame, and checks labels,
 * gates, enemies and saved prefs. Saved keys such as wave, kill, time and health0 carry state into
 * Load and back out again, so a test sets the keys it relies on before loading. Gate(i) reads a
 * gate's state as "open", "close" or null, and Label reads a named UI text.
 */
using System.Linq;
using UnityEngine;
using Invector;
using Xunit;

public class WaveTests : ArenaTest
{
    [Fact]
    public void StartLoadsTheHeroAndOpensTheStore()
    {
        // 125 seconds is 2 minutes 5 seconds, which is why the time label reads "TIME: 02:05".
        PlayerPrefs.SetFloat("time", 125);
        // A saved hero health of zero still gives a living hero: after Run(5) the health and its
        // label both read 1.
        PlayerPrefs.SetFloat("health0", 0);
        Load();
        Assert.Equal("Hero(Clone)", Player.name);
        Assert.Equal("TIME: 02:05", Label("timeLabel"));
        Assert.Equal("open", Gate(0));
        Run(5);
        Assert.Equal(1, Health(Player));
        Assert.Equal("HEALTH: 1", Label("healthText"));
        // Store phase: the first two gates are closed and the third reports null. The trader
        // stands at merchant point 1, and Body(1) waits at store point 0.
        Assert.Equal(new[] { "close", "close", null }, new[] { Gate(0), Gate(1), Gate(2) });
        Assert.Equal(Game.merchantPoints[1].position, Get<v_AICompanion>("Trader(Clone)").transform.position);
        // Body(1)'s hire action shows its price, and its sphere collider is enabled so it can be
        // interacted with.
        var hire = Body(1).GetComponentInChildren<NPCAction>();
        Assert.Equal("Hire: 200 Gold", hire.message);
        Assert.True(hire.GetComponent<SphereCollider>().enabled);
        Assert.Equal(Game.companionStorePoints[0].position, Body(1).transform.position);
        // The next-wave button is only shown once the store has opened.
        Assert.True(Game.nextWaveButton.gameObject.activeSelf);
    }

    [Fact]
    public void NextWaveSpawnsUpToTenEnemiesWithHealthByWave()
    {
        // From saved wave 1, StartWave moves to wave 2. That wave has two enemies whose health
        // lies in 90..98 and equals their maxHealth.
        PlayerPrefs.SetInt("wave", 1);
        Load();
        StartWave(8);
        Assert.Equal(2, PlayerPrefs.GetInt("wave"));
        Assert.Equal("WAVE: 2", Label("waveLabel"));
        Assert.Equal(2, Enemies.Length);
        Assert.All(Enemies, e => Assert.InRange(Health(e), 90, 98));
        Assert.All(Enemies, e => Assert.Equal(Health(e), e.GetComponent<vCharacter>().maxHealth));

        // From wave 54 the count reaches ten, and every enemy starts at 350 health.
        PlayerPrefs.SetInt("wave", 54);
        Load();
        StartWave(24);
        Assert.Equal(10, Enemies.Length);
        Assert.All(Enemies, e => Assert.Equal(350, Health(e)));
    }

    [Fact]
    public void WaveTypeTogglesAutoAndManualWaves()
    {
        Load();
        Run(5);
        // The first click switches to auto waves without finishing the wave or changing the wave
        // number. The second click switches back to manual.
        Assert.True(Click("WaveType"));
        Assert.Equal("AUTO WAVE", Game.waveTypeButtonLabel.text);
        Assert.False(Game.isWaveFinished());
        Assert.Equal("WAVE: 1", Label("waveLabel"));
        Assert.True(Click("WaveType"));
        Assert.Equal("MANUAL WAVE", Game.waveTypeButtonLabel.text);
        // Six more seconds hide the next-wave button and the Smith, and the clock then reads
        // 00:05.
        Run(6);
        Assert.False(Game.nextWaveButton.gameObject.activeSelf);
        Assert.Equal("TIME: 00:05", Label("timeLabel"));
        Assert.False(Get<v_AICompanion>("Smith(Clone)").gameObject.activeSelf);
    }

    [Fact]
    public void GatesCloseWhenTheLastEnemyHasEntered()
    {
        PlayerPrefs.SetInt("wave", 1);
        Load();
        Run(5);
        Click("NextWave");
        Run(8);
        // Trigger(false) is the trigger enemies pass when entering. With one of the two enemies
        // inside, gate 0 stays open and that enemy turns aggressive at first sight.
        Host.Touch(Enemies[0], Trigger(false));
        Host.Frame();
        Assert.Equal("open", Gate(0));
        Assert.True(Enemies[0].GetComponent<v_AIController>().agressiveAtFirstSight);
        // Only when the second and last enemy enters do all three gates close.
        Host.Touch(Enemies[1], Trigger(false));
        Host.Frame();
        Assert.Equal(new[] { "close", "close", "close" }, new[] { Gate(0), Gate(1), Gate(2) });
    }

    [Fact]
    public void TheLastKillEndsTheWaveWithItsReward()
    {
        // From saved wave 2 the wave has three enemies, as the kill count of 3 below shows. The
        // hero's weapon 0 is saved so its move to the spine can be checked at the end.
        PlayerPrefs.SetInt("wave", 2);
        PlayerPrefs.SetInt("player_weapon0", 0);
        Load();
        StartWave(10);
        Assert.True(Invector.vHUDController.instance.attackButton.gameObject.activeSelf);
        // One kill out of three leaves the wave unfinished.
        Enemies[0].GetComponent<vCharacter>().TakeDamage(999);
        Assert.False(Game.isWaveFinished());
        // Killing the rest ends the wave. It saves kill 3, shows and credits a 200 gold reward,
        // opens the complete panel, hides the attack button and puts the right weapon on the
        // spine.
        KillAll();
        Assert.Equal("KILL: 3", Label("killLabel"));
        Assert.Equal(3, PlayerPrefs.GetInt("kill"));
        Assert.True(Game.isWaveFinished());
        Assert.Equal("REWARD: 200 GOLD", Game.earnedText.text);
        Assert.Equal(200, Gold);
        Assert.True(Shown("completePanel"));
        Assert.False(Invector.vHUDController.instance.attackButton.gameObject.activeSelf);
        Assert.Equal(Spine(Player), Hands(Player).rightWeapon.transform.parent);
    }

    [Fact]
    public void CompletePanelStartsTheNextWaveOrGoesToMarket()
    {
        Load();
        StartWave();
        KillAll();
        // The time label is captured so the test can show that starting the next wave changes it.
        var time = Label("timeLabel");
        // StartNextWave goes straight to wave 2 with two enemies, keeps the complete panel
        // transparent and hides the reward ad button.
        Assert.True(Click("StartNextWave"));
        Run(10);
        Assert.Equal("WAVE: 2", Label("waveLabel"));
        Assert.NotEqual(time, Label("timeLabel"));
        Assert.Equal(2, Enemies.Length);
        Assert.Equal(0, Get<CanvasGroup>("completePanel").alpha);
        Assert.False(Game.rewardAdButton.activeSelf);
        KillAll();
        // GoToMarket returns to the store: the ad button, the Smith and the next-wave button come
        // back, and the panel stays at alpha 0.
        Assert.True(Click("GoToMarket"));
        Run(5);
        Assert.True(Game.rewardAdButton.activeSelf);
        Assert.True(Get<v_AICompanion>("Smith(Clone)").gameObject.activeSelf);
        Assert.True(Game.nextWaveButton.gameObject.activeSelf);
        Assert.Equal(0, Get<CanvasGroup>("completePanel").alpha);
    }

    [Fact]
    public void HeroDeathLosesTheWaveAndTheGame()
    {
        // Wave and kill are seeded non-zero so the reset to 0 on death can be seen.
        PlayerPrefs.SetInt("wave", 1);
        PlayerPrefs.SetInt("kill", 5);
        Load();
        StartWave(8);
        Player.GetComponent<vCharacter>().TakeDamage(999);
        Host.Frame();
        // On death the game is over and the exit panel shows. Gate 2 opens, and every enemy
        // switches to patrolling finishWaypointArea.
        Assert.True(Game.IsGameOver());
        Assert.True(Game.ExitPanel.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("wave"));
        Assert.Equal(0, PlayerPrefs.GetInt("kill"));
        Assert.Equal("open", Gate(2));
        Assert.All(Enemies, e => Assert.Equal(Game.finishWaypointArea, e.GetComponent<v_AIController>().pathArea));
        Assert.All(Enemies, e => Assert.Equal(v_AIMotor.AIStates.PatrolWaypoints, e.GetComponent<v_AIController>().currentState));

        // An enemy that dies now is one less to leave, not a kill.
        Enemies[0].GetComponent<vCharacter>().TakeDamage(999);
        Assert.Equal(0, PlayerPrefs.GetInt("kill"));
        // Trigger(true) is the exit the enemies walk to. Once none is left, gate 2 closes, the
        // game-over state clears and the hero is back at health 1.
        Host.Touch(Enemies[0], Trigger(true));
        Run(2);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Enemy"));
        Assert.Equal("close", Gate(2));
        Assert.False(Game.IsGameOver());
        Assert.Equal(1, Health(Player));
        // Five more seconds reopen the store, shown by the next-wave button.
        Run(5);
        Assert.True(Game.nextWaveButton.gameObject.activeSelf);
    }

    [Fact]
    public void GameStateQueries()
    {
        // Body 1 is a hired companion holding weapon 7, the bow.
        PlayerPrefs.SetInt("player_weapon1", 7);
        PlayerPrefs.SetInt("companion_hired1", 1);
        Load();
        var unarmed = Hands(Player);
        var armed = Hands(Body(1));
        // The companion's hands count as unarmed before the wave starts and as armed after it. The
        // hero, who holds nothing, stays unarmed throughout.
        Assert.True(Game.isPlayerUnarmed(armed));
        StartWave();
        Assert.False(Game.isPlayerUnarmed(armed));
        Assert.True(Game.isPlayerUnarmed(unarmed));

        // The bow made the companion an archer; each archer call scales again, a companion call resets.
        var ai = Body(1).GetComponent<v_AIController>();
        var prefab = Game.companionPrefabs[0].GetComponent<v_AIController>();
        // Archer mode multiplies chaseStopDistance by 100. A second archer call multiplies it
        // again to 10000 times and sets maxAttackCount to 1. Comparisons use 3 and 1 decimals of
        // precision.
        Assert.Equal(prefab.chaseStopDistance * 100, ai.chaseStopDistance, 3);
        Game.ChangeAIBehaviour(ai, true, true);
        Assert.Equal(prefab.chaseStopDistance * 10000, ai.chaseStopDistance, 1);
        Assert.Equal(1, ai.maxAttackCount);
        Game.ChangeAIBehaviour(ai, true, false);
        Assert.Equal(prefab.chaseStopDistance, ai.chaseStopDistance);
        Assert.Equal(prefab.maxAttackCount, ai.maxAttackCount);
        var enemy = Enemies[0].GetComponent<v_AIController>();
        enemy.maxDetectDistance = 1;
        // A non-archer call on an enemy restores maxDetectDistance from the first enemy prefab,
        // undoing the manual change to 1.
        Game.ChangeAIBehaviour(enemy, false, false);
        Assert.Equal(Game.enemyPrefabs[0].GetComponent<v_AIController>().maxDetectDistance, enemy.maxDetectDistance);
    }
}
