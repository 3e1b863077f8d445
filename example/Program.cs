// Starts the arena (scene 1) and plays it from typed commands on standard input, one a line, printing
// a short status after each. Loading scene 0, the menu, which is not part of this project, ends it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Invector;

// Arena.Build makes scene 1 once it is loaded; one frame runs before the first status, just as
// After runs one after each command.
Host.RegisterScene(1, Arena.Build);
SceneManager.LoadScene(1);
Host.Frame();
Console.WriteLine("Commands: wait S | key O/I/M/K | click BUTTON | touch A B | hit NAME DAMAGE | anim NAME PARAMETER [VALUE] | enter | leave");
Console.WriteLine("Names: hero, companion N, enemy N, entrance, exit, trap, a weapon on the ground (Sword, Shield, ...)");
// Counts the Host.Log entries already shown, so each Status prints only newer ones.
int logged = 0;
Status();
string line;
// The scene check comes first, so no more lines are read once an input leaves scene 1; the end of
// input also stops the loop.
while (SceneManager.GetActiveScene().buildIndex == 1 && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
    // Blank lines are skipped with no echo and no status.
    if (words.Count == 0)
        continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(Play(words) ?? "unknown command or name: " + line);
    if (SceneManager.GetActiveScene().buildIndex == 1)
        Status();
}
if (SceneManager.GetActiveScene().buildIndex == 0)
    Console.WriteLine("The menu (scene 0) is loaded: it is not part of this project, so the program ends.");

// Carries out one command; null when the command or a name in it is unknown.
string Play(List<string> words)
{
    // Play and Find take words off the front; each case rejects leftovers through words.Count, so
    // "wait 1 2" is unknown.
    string command = words[0];
    words.RemoveAt(0);
    switch (command)
    {
        case "wait" when words.Count == 1 && float.TryParse(words[0], out var seconds):
            Host.Run(seconds);
            return "ok";
        // Matching ignores case, so "key o" presses KeyCode.O; this case returns without After, so
        // no frame follows the press.
        case "key" when words.Count == 1 && Enum.TryParse<KeyCode>(words[0], true, out var key):
            Host.Press(key);
            return "ok";
        case "click" when words.Count == 1:
            // Several buttons can share a name, such as Exit on the pause and exit panels; Any
            // stops at the first one Host.Click accepts.
            var buttons = Host.All<Button>().Where(b => b.name == words[0]).ToList();
            if (buttons.Count == 0)
                return null;
            return After(buttons.Any(Host.Click) ? "ok" : "not clickable now");
        case "touch":
            var a = Find(words);
            var b = Find(words);
            if (!a || !b || words.Count > 0)
                return null;
            // Touching a companion whose hire trigger is enabled reaches that trigger instead, so
            // "touch hero companion 1" touches its NPCAction child.
            if (b.GetComponentInChildren<NPCAction>() is NPCAction hire && hire.GetComponent<Collider>().enabled)
                b = hire.gameObject;
            return After(Host.Touch(a, b) ? "ok" : "no contact: one of them is off");
        // The damage is the last word and the rest is the name: "hit enemy 2 30" strikes the
        // second living enemy for 30.
        case "hit" when words.Count > 1 && float.TryParse(words[^1], out var damage):
            words.RemoveAt(words.Count - 1);
            var target = Find(words);
            if (!target || words.Count > 0)
                return null;
            target.GetComponent<vCharacter>().TakeDamage(damage);
            return After("ok");
        case "anim":
            var body = Find(words);
            if (!body || words.Count < 1 || words.Count > 2)
                return null;
            var animator = body.GetComponent<Animator>();
            // One word fires a trigger and two set an integer: "anim hero pick_up 1" enters the
            // weapon pickup state on a later frame.
            if (words.Count == 1)
                animator.SetTrigger(words[0]);
            else if (int.TryParse(words[1], out var value))
                animator.SetInteger(words[0], value);
            else
                return null;
            return After("ok");
        // Both labels share one body, and every Enemy-tagged object, alive or not, touches the
        // chosen gate's trigger.
        case "enter" when words.Count == 0:
        case "leave" when words.Count == 0:
            var gate = Find(new List<string> { command == "leave" ? "exit" : "entrance" });
            foreach (var enemy in GameObject.FindGameObjectsWithTag("Enemy"))
                Host.Touch(enemy, gate);
            return After("ok");
    }
    return null;
}

// An input is taken within a frame: one runs after it.
string After(string answer)
{
    Host.Frame();
    return answer;
}

// Takes a name (and its number) from the front of the words.
GameObject Find(List<string> words)
{
    if (words.Count == 0)
        return null;
    string name = words[0].ToLowerInvariant();
    words.RemoveAt(0);
    int n = 1;
    // Only companion and enemy take a number, which defaults to 1; "enemy 2" is the second enemy
    // with health above 0, and a number past the end gives null.
    if ((name == "companion" || name == "enemy") && words.Count > 0 && int.TryParse(words[0], out var number))
    {
        n = number;
        words.RemoveAt(0);
    }
    switch (name)
    {
        case "hero":
        case "companion":
            return Body(name == "hero" ? 0 : n);
        case "enemy":
            return GameObject.FindGameObjectsWithTag("Enemy").Where(e => e.GetComponent<vCharacter>().currentHealth > 0).ElementAtOrDefault(n - 1);
        case "entrance":
        case "exit":
            return Host.All<ArenaGate>().First(g => g.exit == (name == "exit")).gameObject;
        case "trap":
            return Host.All<TrapTrigger>().First().gameObject;
    }
    // Any other word is matched as a prefix of an unparented weapon's name, ignoring case, so "sw"
    // finds Sword; held and prefab weapons have parents and never match, and the result is the
    // weapon's Pickup child.
    return UnityEngine.Object.FindObjectsOfType<vMeleeWeapon>()
        .FirstOrDefault(w => w.transform.parent == null && w.name.StartsWith(name, StringComparison.OrdinalIgnoreCase))?.GetComponentInChildren<vCollectableStandalone>().gameObject;
}

// The active body (controlled or AI) of character N: 0 the hero, 1 and up the companions.
GameObject Body(int id) => Host.All<CharSettings>().FirstOrDefault(c => c.characterID == id && c.gameObject.activeInHierarchy)?.gameObject;

void Status()
{
    var gm = GameManager.Instance;
    var player = gm.GetCurrentPlayer();
    var character = player.GetComponent<vCharacter>();
    var enemies = GameObject.FindGameObjectsWithTag("Enemy").Count(e => e.GetComponent<vCharacter>().currentHealth > 0);
    var hired = Host.All<v_AICompanion>().Where(c => c.playable && !c.isMainCharacter && c.gameObject.activeInHierarchy).Select(c => c.name);
    Console.WriteLine($"  {gm.waveLabel.text} | {gm.killLabel.text} | {gm.timeLabel.text} | {gm.waveTypeButtonLabel.text} | {gm.joyModeLabel.text} | "
        + $"{vHUDController.instance.healthText.text} | {UnityEngine.Object.FindObjectOfType<HUDFPS>().GetComponent<Text>().text} | gold {PlayerWallet.instance.Balance} | "
        + $"enemies alive {enemies} | hired: {Join(hired)}");
    var spine = player.GetComponentInChildren<SpineObject>().transform;
    // Held weapons are any vMeleeWeapon under the player, named together with their parent, such
    // as a hand.
    var held = player.GetComponentsInChildren<vMeleeWeapon>().Select(w => w.name + " on " + w.transform.parent.name);
    var hanging = spine.GetComponentsInChildren<Transform>().Where(t => t.parent == spine && !t.GetComponent<vMeleeWeapon>()).Select(t => t.name);
    var buttons = new Component[] { gm.nextWaveButton, vHUDController.instance.attackButton, gm.lockOnButton, gm.rewardAdButton.transform }
        .Where(b => b.gameObject.activeInHierarchy).Select(b => b.name);
    var playing = Host.All<Animation>().Where(a => a.gameObject.activeInHierarchy && Host.Playing(a) != null).Select(a => a.name);
    Console.WriteLine($"  player {player.name} {character.currentHealth} hp {character.currentSpirit} spirit | holds: {Join(held)} | also on Spine: {Join(hanging)}"
        + $" | buttons: {Join(buttons)} | playing: {Join(playing)}");
    // Each window with its texts in order; a button that takes no clicks now is marked.
    var showing = Host.All<CanvasGroup>().Where(g => g.gameObject.activeInHierarchy && g.alpha > 0).Select(g => g == gm.hudPanel || g == gm.controlsPanel ? g.name
        : g.name + " [" + Join(g.GetComponentsInChildren<Text>().Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text))
            .Select(t => t.transform.parent.GetComponent<Button>() is Button b && !Host.Clickable(b) ? t.text + " (no clicks)" : t.text)) + "]");
    Console.WriteLine($"  showing: {Join(showing)} | gates: {Join(gm.gates.Select(g => g.name + " " + (Host.LastState(g) ?? "close")))}"
        + $" | on the ground: {Join(UnityEngine.Object.FindObjectsOfType<vMeleeWeapon>().Where(w => w.transform.parent == null).Select(w => w.name))}");
    // Only entries added since the last Status are shown, each cut to its first line, and of these
    // only the last 8 print; 11 new entries print 8 and a note of 3 left out, while with fewer
    // than 8 the negative Skip prints all.
    var log = Host.Log.Skip(logged).Select(l => l.Split('\n')[0]).ToList();
    logged = Host.Log.Count;
    foreach (var l in log.Skip(log.Count - 8))
        Console.WriteLine("  log: " + l);
    if (log.Count > 8)
        Console.WriteLine($"  log: ({log.Count - 8} earlier lines left out)");
}

string Join(IEnumerable<string> items) => string.Join(", ", items);
