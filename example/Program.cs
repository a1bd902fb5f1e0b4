// The start, in the Unity editor's and player's place: builds the scenes in code, runs the frames, reads typed input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Commands are read one line at a time and each runs against whatever scene is loaded; the quit
/// flag is the only state this class changes between them.
/// </summary>
public static class Program
{
    /// <summary>
    /// The same array fills the character dropdown and, in order, the five character prefabs, so
    /// dropdown index 0 lines up with character1Prefab, Dori's kart. It must keep exactly five
    /// names because BuildRace reads karts[0] through karts[4].
    /// </summary>
    static readonly string[] characters = { "Dori", "Leafy", "Nemu", "Ori", "Pip" };
    static bool quit;

    public static void Main()
    {
        RegisterScenes();
        // Set from the quitting event, so a quit raised by any command stops the loop before the
        // next line is read.
        Application.quitting += () => quit = true;
        SceneManager.LoadScene("MainMenu");
        // The quit check comes before ReadLine, so no line is consumed after quitting; end of
        // input (null) also ends the loop.
        for (string line; !quit && (line = Console.ReadLine()) != null;)
        {
            Command(line);
        }
        PlayerPrefs.Save(); // as Unity's player does when it ends
    }

    public static void RegisterScenes()
    {
        // The keys match the map dropdown's option texts in BuildMainMenu. The two numbers are the
        // half-width and half-length of the waypoint rectangle, so Harbour's corners lie at x =
        // ±25, z = ±15.
        SceneManager.builders["MainMenu"] = BuildMainMenu;
        SceneManager.builders["Harbour"] = () => BuildRace(25f, 15f);
        SceneManager.builders["Canyon"] = () => BuildRace(35f, 12f);
    }

    // A frame of no time first draws the screen, starting a newly loaded scene's scripts.
    public static void Command(string line)
    {
        Engine.Frame(0f);
        // The appended empty word makes words[0] and words[1] always exist. A blank line becomes
        // [""] and runs zero frames, and "click Start" becomes ["click", "Start", ""], so Click
        // gets "" as its value.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append("").ToArray();
        try
        {
            if (words[0] == "click") Click(words[1], words[2]);
            else if (words[0] == "pick") (GameObject.Find(words[1]) ?? throw new ArgumentException("no object " + words[1])).GetComponent<TMP_Dropdown>().value = int.Parse(words[2]);
            else if (words[0] == "hold") Hold(words.Skip(1).SkipLast(1).Select(word => word.Split('=')));
            else if (words[0] == "press") Input.pressed.Add(Enum.Parse<KeyCode>(words[1]));
            else if (words[0] == "show") Show();
            else if (words[0] != "wait" && words[0] != "") throw new ArgumentException("no command " + words[0]);
            // Sets how many frames run after the command: one for press, round(seconds × 60) for
            // wait, and none otherwise. So "wait 1.5" runs 90 frames, while "wait" with no number
            // reaches float.Parse("") and is reported as an error.
            for (int frame = words[0] == "press" ? 1 : words[0] == "wait" ? (int)Math.Round(Number(words[1]) * 60f) : 0; frame > 0; frame--)
            {
                Engine.Frame(1f / 60f);
            }
        }
        catch (Exception e)
        {
            // Methods run through reflection in Click throw a TargetInvocationException, so the
            // inner exception's message is the one printed.
            Console.WriteLine("error: " + (e.InnerException ?? e).Message);
        }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same whatever the machine's locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Each hold replaces the previous one: both collections are cleared first, so "hold" alone
    /// releases every key and axis. Pairs are applied in order, so an unknown axis throws after the
    /// earlier pairs were already set.
    /// </summary>
    static void Hold(IEnumerable<string[]> pairs)
    {
        Input.axes.Clear();
        Input.held.Clear();
        // A bare word is a held key. "Mouse_X" carries an underscore because words are split on
        // spaces, and it is stored under "Mouse X".
        foreach (string[] pair in pairs)
        {
            if (pair.Length == 1) Input.held.Add(Enum.Parse<KeyCode>(pair[0]));
            else if (new[] { "Vertical", "Horizontal", "Mouse_X" }.Contains(pair[0])) Input.axes[pair[0].Replace('_', ' ')] = Number(pair[1]);
            else throw new ArgumentException("no axis " + pair[0]);
        }
    }

    /// <summary>
    /// Calls every enabled script whose own type declares a public instance method with this name,
    /// not just the first; DeclaredOnly keeps inherited methods such as ToString out. The value
    /// string is converted to each parameter's type with invariant culture, so "0.3" becomes 0.3f
    /// for a float parameter, and a method with no parameters ignores it.
    /// </summary>
    static void Click(string name, string value)
    {
        var targets = Object.FindObjectsOfType<MonoBehaviour>().Where(s => s.enabled)
            .Select(script => (script, method: script.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)))
            .Where(t => t.method != null).ToArray();
        if (targets.Length == 0) throw new ArgumentException("no button for " + name);
        foreach (var (script, method) in targets)
        {
            method.Invoke(script, method.GetParameters().Select(p => Convert.ChangeType(value, p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
        }
    }

    /// <summary>
    /// Prints one line per game object, with its components grouped under it, adding the state of
    /// any text, slider, toggle, dropdown or playing audio component it has.
    /// </summary>
    static void Show()
    {
        Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
        foreach (var parts in Object.FindObjectsOfType<Component>().GroupBy(c => c.gameObject))
        {
            Console.WriteLine(parts.Key.name + " at " + parts.Key.transform.position + " scale " + parts.Key.transform.localScale + string.Concat(parts.Select(c => c switch
            {
                TMP_Text text => " text \"" + text.text + "\"",
                Slider slider => " value " + slider.value,
                Toggle toggle => " on " + toggle.isOn,
                TMP_Dropdown dropdown => " chosen " + dropdown.options[dropdown.value].text,
                AudioSource source when source.isPlaying => " playing " + source.clip?.name,
                _ => ""
            })));
        }
    }

    /// <summary>
    /// Position and scale are local. The tuple assigns the parent first, so x, y and z are relative
    /// to the parent when one is given.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f, float scale = 1f)
    {
        var g = new GameObject(name);
        (g.transform.parent, g.transform.localPosition, g.transform.localScale) = (parent, new Vector3(x, y, z), Vector3.one * scale);
        return g;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component => Make(name, parent).AddComponent<T>();
    /// <summary>
    /// The clip carries only a name, which Show prints while a source plays it.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    static TMP_Dropdown Dropdown(string name, Transform parent, string[] options)
    {
        TMP_Dropdown dropdown = Add<TMP_Dropdown>(name, parent);
        dropdown.options = options.Select(option => new TMP_Dropdown.OptionData(option)).ToList();
        return dropdown;
    }

    /// <summary>
    /// Built for both the main menu's options panel and the pause panel, so the two show the same
    /// three controls.
    /// </summary>
    static (Slider, TMP_Text, Toggle) Options(Transform panel) => (Add<Slider>("Volume", panel), Add<TMP_Text>("VolumeLabel", panel), Add<Toggle>("Fullscreen", panel));

    static void BuildMainMenu()
    {
        GameObject lobby = Make("LobbyPanel"), options = Make("OptionsPanel");
        (Slider slider, TMP_Text label, Toggle toggle) = Options(options.transform);
        MenuManager menu = Add<MenuManager>("MenuManager");
        // Its private [SerializeField] fields, set as Unity's serializer does.
        foreach (var (field, value) in new (string, object)[]
        {
            ("mainMenuPanel", Make("MainMenuPanel")), ("lobbyPanel", lobby), ("optionsPanel", options), ("creditsPanel", Make("CreditsPanel")),
            ("mapDropdown", Dropdown("Map", lobby.transform, new[] { "Harbour", "Canyon" })), ("characterDropdown", Dropdown("Character", lobby.transform, characters)),
            ("volumeSlider", slider), ("volumeLabel", label), ("fullscreenToggle", toggle)
        })
        {
            // Field names must match MenuManager's private fields exactly; a wrong name makes
            // GetField return null and SetValue throw.
            typeof(MenuManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, value);
        }
    }

    static void BuildRace(float w, float l)
    {
        Make("Ground", null, 0f, -100f, 0f, 200f).AddComponent<Collider>();
        // The corners go (-w,-l), (-w,l), (w,l), (w,-l), raised to y 0.25; for Harbour that is
        // (-25,-15), (-25,15), (25,15), (25,-15).
        Transform[] waypoints = new[] { (-w, -l), (-w, l), (w, l), (w, -l) }.Select((p, i) => Make("Waypoint " + i, null, p.Item1, 0.25f, p.Item2).transform).ToArray();
        Transform prefabs = Make("Prefabs").transform;
        // Deactivating the parent keeps the template karts and the burst effect under it inactive
        // in the scene.
        prefabs.gameObject.SetActive(false);
        ParticleSystem effect = Add<ParticleSystem>("BurstEffect", prefabs);
        // Passing no waypoints makes each template a player kart with a KartController.
        GameObject[] karts = characters.Select(name => Kart(Make(name, prefabs), effect, null)).ToArray();
        RaceController race = Add<RaceController>("RaceController");
        (race.character1Prefab, race.character2Prefab, race.character3Prefab, race.character4Prefab, race.character5Prefab) = (karts[0], karts[1], karts[2], karts[3], karts[4]);
        (race.countdownText, race.winPanel, race.losePanel) = (Add<TMP_Text>("Countdown"), Make("WinPanel"), Make("LosePanel"));
        race.cameraController = Make("Main Camera", null, 0f, 5f, -10f).AddComponent<CameraFollow>();
        // The spawn sits near the (w, -l) corner, at (20, 0.25, -15) for Harbour, facing the same
        // -90° yaw that Kart gives every kart.
        race.playerSpawnLocation = Make("SpawnPoint", null, w - 5f, 0.25f, -l).transform;
        race.playerSpawnLocation.rotation = Quaternion.Euler(0, -90, 0);
        // AI 1 starts on the same edge, 12 units further toward -x than the spawn, and its list
        // starts at waypoint 0. AI 2 starts at (-w, 5-l), beside waypoint 0, so its list is
        // rotated to begin at waypoint 1 and end with waypoint 0.
        race.cars = new List<GameObject>
        {
            Kart(Make("AI 1", null, w - 17f, 0.25f, -l), effect, waypoints),
            Kart(Make("AI 2", null, -w, 0.25f, 5f - l), effect, waypoints.Skip(1).Append(waypoints[0]).ToArray())
        };
        PauseMenu pause = Add<PauseMenu>("PauseMenu");
        pause.pauseMenuPanel = Make("PausePanel");
        pause.pauseMenuPanel.AddComponent<CanvasGroup>();
        (pause.volumeSlider, pause.volumeLabel, pause.fullscreenToggle) = Options(pause.pauseMenuPanel.transform);
    }

    // Without waypoints, a player's kart.
    static GameObject Kart(GameObject kart, ParticleSystem effect, Transform[] waypoints)
    {
        (kart.transform.localScale, kart.transform.rotation) = (new Vector3(1f, 0.5f, 2f), Quaternion.Euler(0, -90, 0));
        kart.AddComponent<Collider>();
        Rigidbody body = kart.AddComponent<Rigidbody>();
        GameObject spear = Make("Spear", kart.transform, 0f, 0f, 3f, 0.5f), bubbleObject = Make("Bubble", kart.transform, 0f, 0f, 0f, 2f);
        spear.AddComponent<Collider>();
        spear.tag = "Spear";
        // As a trigger, the bubble reports overlaps without blocking other colliders.
        bubbleObject.AddComponent<Collider>().isTrigger = true;
        Bubble bubble = bubbleObject.AddComponent<Bubble>();
        (bubble.burstEffect, bubble.burstSound, bubble.explosionForce) = (effect, Clip("Burst"), 250f);
        if (waypoints == null)
        {
            KartController controller = kart.AddComponent<KartController>();
            (controller.bubble, controller.idleSound, controller.accelerationSound, controller.boostSound) = (bubble, Clip("Idle"), Clip("Acceleration"), Clip("Boost"));
            return kart;
        }
        AIRacing ai = kart.AddComponent<AIRacing>();
        (ai.waypoints, ai.forwardSpeed, ai.speedVariation, body.drag) = (waypoints, 24f, 5f, 3f);
        return kart;
    }
}
