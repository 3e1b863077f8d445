using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Invector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds the arena as the program does, from the saved preferences a test sets first, and drives it
// with the host's calls: frames, clicks, touches, hits and animator parameters.
public abstract class ArenaTest : IDisposable
{
    protected ArenaTest()
    {
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1;
        Host.RegisterScene(1, Arena.Build);
    }

    public void Dispose()
    {
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
        Host.Log.Clear();
    }

    protected static GameManager Game => GameManager.Instance;
    protected static GameObject Player => Game.GetCurrentPlayer();
    protected static float Gold => PlayerWallet.instance.Balance;
    protected static GameObject[] Enemies => GameObject.FindGameObjectsWithTag("Enemy").Where(e => Health(e) > 0).ToArray();

    protected static void Load()
    {
        SceneManager.LoadScene(1);
        Host.Frame();
    }

    protected static void Run(float seconds) => Host.Run(seconds);
    protected static bool Click(string name) => Host.All<Button>().Where(b => b.name == name).Any(Host.Click);
    protected static T Get<T>(string name) where T : Component => Host.All<T>().First(c => c.name == name);
    protected static string Label(string name) => Get<Text>(name).text;
    protected static bool Shown(string name) => Get<CanvasGroup>(name).alpha == 1 && Get<CanvasGroup>(name).blocksRaycasts;
    protected static float Health(GameObject character) => character.GetComponent<vCharacter>().currentHealth;
    protected static vMeleeManager Hands(GameObject character) => character.GetComponent<vMeleeManager>();
    protected static Transform Spine(GameObject character) => character.GetComponentInChildren<SpineObject>().transform;
    protected static string Gate(int i) => Host.LastState(Game.gates[i]);
    protected static GameObject Trigger(bool exit) => Host.All<ArenaGate>().First(g => g.exit == exit).gameObject;

    // The active body, controlled or AI, of character id (0 the hero).
    protected static GameObject Body(int id) =>
        Host.All<CharSettings>().First(c => c.characterID == id && c.gameObject.activeInHierarchy).gameObject;

    // Waits for the store, starts the next wave and waits until its enemies are in the arena.
    protected static void StartWave(float seconds = 6)
    {
        Run(5);
        Assert.True(Click("NextWave"));
        Run(seconds);
        foreach (var enemy in Enemies)
            Host.Touch(enemy, Trigger(false));
    }

    protected static void KillAll()
    {
        foreach (var enemy in Enemies)
            enemy.GetComponent<vCharacter>().TakeDamage(999);
        Run(1);
    }
}
