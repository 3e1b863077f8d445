/*
 * Checks the arena's companion through its saved keys: companion_hired1 marks the knight as hired
 * and health1 holds its health. The tests cover paying gold to hire it, reloading it as hired, and
 * switching control between hero and knight with health and weapons carried over. They also cover
 * what each death costs and when a death loses the wave.
 */
using UnityEngine;
using Invector;
using Xunit;

public class CompanionTests : ArenaTest
{
    /// <summary>
    /// Touching the player against the NPCAction child of Body(1) is the hire attempt. The
    /// companion's playable flag then tells whether the knight counts as hired.
    /// </summary>
    static bool Hire()
    {
        Host.Touch(Player, Body(1).GetComponentInChildren<NPCAction>().gameObject);
        return Body(1).GetComponent<v_AICompanion>().playable;
    }

    [Fact]
    public void HiringPaysThePriceWhenTheWalletCoversIt()
    {
        // 199 gold is one short of the 200 price, so the first attempt fails and leaves 199.
        // Receiving 101 gives 300, and the hire leaves 100.
        PlayerPrefs.SetFloat("gold", 199);
        Load();
        Run(5);
        Assert.False(Hire());
        Assert.Equal(199, Gold);
        Assert.Contains("Hire: 200 Gold", Host.Log);
        PlayerWallet.instance.Receive(101);
        Assert.True(Hire());
        Assert.Equal(100, Gold);
        Assert.Equal(1, PlayerPrefs.GetInt("companion_hired1"));
        Assert.Equal(Game.companionHiredPoints[0].position, Body(1).transform.position);
        // A second touch on a hired knight still reports hired but charges nothing, so gold stays
        // at 100.
        Assert.True(Hire());
        Assert.Equal(100, Gold);

        // A hired companion comes back hired, with its saved health, and is not for hire in the store.
        PlayerPrefs.SetFloat("health1", 40);
        // Reloading reads back companion_hired1, which the hire stored as 1, together with health1
        // set just above to 40.
        Load();
        Run(5);
        Assert.True(Body(1).GetComponent<v_AICompanion>().playable);
        Assert.Equal(40, Health(Body(1)));
        Assert.Equal(Game.companionHiredPoints[0].position, Body(1).transform.position);
        Assert.False(Body(1).GetComponentInChildren<NPCAction>().GetComponent<SphereCollider>().enabled);
        Assert.Equal(Player.transform, Body(1).GetComponent<v_AICompanion>().followTarget);
    }

    [Fact]
    public void SwitchingPlayersMovesHealthAndWeapons()
    {
        // With no companion hired, the switch click is accepted but the hero stays in control.
        Load();
        Assert.True(Click("SwitchPlayer"));
        Assert.Equal("Hero(Clone)", Player.name);

        // The hero's weapon slot is 5 and the knight's is 0, so each body starts with its own
        // weapon before the swap.
        PlayerPrefs.SetInt("companion_hired1", 1);
        PlayerPrefs.SetInt("player_weapon1", 0);
        PlayerPrefs.SetInt("player_weapon0", 5);
        Load();
        Run(1);
        var sword = Hands(Body(1)).rightWeapon;
        // 30 damage taken as the AI knight shows up as 70 health once the player controls the
        // knight. The sword the AI held is the same object in the player's hands.
        Body(1).GetComponent<vCharacter>().TakeDamage(30);
        Assert.True(Click("SwitchPlayer"));
        Assert.Equal("Knight(Clone)", Player.name);
        Assert.Equal("Player", Player.tag);
        Assert.Equal(70, Health(Player));
        Assert.Equal(sword, Hands(Player).rightWeapon);
        Assert.Equal(Player.transform, Object.FindObjectOfType<vThirdPersonCamera>().target);
        Assert.Equal("HeroAI(Clone)", Body(0).name);
        Assert.Equal("Hammer", Hands(Body(0)).rightWeapon.name.Replace("(Clone)", ""));
        Assert.Equal(Player.transform, Body(0).GetComponent<v_AICompanion>().followTarget);
        // The store's walk-in, still under way, leaves the companion under control as it is.
        Run(5);
        Assert.True(Player.activeInHierarchy);
        Assert.Equal(70, Health(Player));
        Assert.True(Click("Hero"));
        Assert.Equal("Hero(Clone)", Player.name);
        Assert.Equal(sword, Hands(Body(1)).rightWeapon);
        Assert.Equal("KnightAI(Clone)", Body(1).name);
    }

    [Fact]
    public void CompanionDeathsCostSpiritAndTheHire()
    {
        // Killing the hired knight in a wave drops the player's spirit to 95, clears the hire and,
        // after 3.1 s, deactivates the body. An enemy kill afterwards raises spirit to 96.
        PlayerPrefs.SetInt("companion_hired1", 1);
        Load();
        StartWave();
        var knight = Body(1);
        knight.GetComponent<vCharacter>().TakeDamage(999);
        Assert.Equal(95, Player.GetComponent<vCharacter>().currentSpirit);
        Assert.False(knight.GetComponent<v_AICompanion>().playable);
        Assert.Equal(0, PlayerPrefs.GetInt("companion_hired1"));
        Run(3.1f);
        Assert.False(knight.activeSelf);
        Enemies[0].GetComponent<vCharacter>().TakeDamage(999);
        Assert.Equal(96, Player.GetComponent<vCharacter>().currentSpirit);

        // The controlled companion dies: control goes back to the hero.
        PlayerPrefs.SetInt("companion_hired1", 1);
        Load();
        StartWave();
        // The player now controls the knight, so its death returns control to the hero without
        // ending the game, while still clearing the hire.
        Click("SwitchPlayer");
        var body = Player;
        body.GetComponent<vCharacter>().TakeDamage(999);
        Assert.Equal("Hero(Clone)", Player.name);
        Assert.False(Game.IsGameOver());
        Assert.Equal(0, PlayerPrefs.GetInt("companion_hired1"));
        Run(3.1f);
        Assert.False(body.activeSelf);
    }

    [Fact]
    public void HeroDeathHandsControlToTheLastCompanionAndItsDeathLosesTheWave()
    {
        PlayerPrefs.SetInt("companion_hired1", 1);
        Load();
        StartWave();
        // Host.Frame lets the death be handled before control is checked. With the knight still
        // alive the hero's death only hands over control and the exit panel stays hidden.
        Player.GetComponent<vCharacter>().TakeDamage(999);
        Host.Frame();
        Assert.Equal("Knight(Clone)", Player.name);
        Assert.False(Game.ExitPanel.activeSelf);
        // The second death leaves no one to take over: control goes back to the hero's name, the
        // game is over and the exit panel shows. About a second later gate 2 reads open.
        Player.GetComponent<vCharacter>().TakeDamage(999);
        Host.Frame();
        Assert.Equal("Hero(Clone)", Player.name);
        Assert.True(Game.IsGameOver());
        Assert.True(Game.ExitPanel.activeSelf);
        Run(1.1f);
        Assert.Equal("open", Gate(2));
    }
}
