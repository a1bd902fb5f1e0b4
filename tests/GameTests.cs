// A test for each job of ../shared/jobs.md, through the start's scenes and commands.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh instance whose constructor reloads the main menu, but engine state is
/// static (objects, time, input, player prefs), which is why parallel runs are turned off.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Collects all console output, so Logged sees Debug.Log text and any exception the engine
    /// prints while running a script.
    /// </summary>
    readonly System.IO.StringWriter log = new System.IO.StringWriter();

    public GameTests()
    {
        Console.SetOut(log);
        Program.RegisterScenes();
        // Resets the scale in case an earlier test stopped while paused; at 0 the engine's clock
        // stands still and every wait would advance nothing.
        Time.timeScale = 1f;
        Load("MainMenu");
    }

    static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Do("hold");
    }

    static void Do(params string[] commands) => Array.ForEach(commands, Program.Command);
    static GameObject Find(string name) => GameObject.Find(name);
    static T Get<T>(string name) => Find(name).GetComponent<T>();
    /// <summary>
    /// Matches by clip name on any active object; a source counts while its isPlaying flag is set.
    /// </summary>
    static bool Playing(string clip) => Object.FindObjectsOfType<AudioSource>().Any(source => source.isPlaying && source.clip?.name == clip);
    /// <summary>
    /// Searches everything logged so far in the current test, so text from an earlier step of the
    /// same test still counts.
    /// </summary>
    bool Logged(string text) => log.ToString().Contains(text);

    /// <summary>
    /// Starts a race with the first character and returns that kart, Dori; 4.2 seconds outlasts the
    /// four one-second countdown steps, so the kart can already move.
    /// </summary>
    static Transform Race()
    {
        Load("MainMenu");
        Do("click ShowLobby", "pick Character 0", "click StartGame", "wait 4.2");
        return Find("Dori").transform;
    }

    [Fact]
    public void MenuPanelsSwitch()
    {
        // GameObject.Find skips inactive objects, so a hidden panel drops out of the list just as
        // a destroyed one does.
        string Panel() => string.Join(" ", new[] { "MainMenu", "Lobby", "Options", "Credits" }.Where(p => Find(p + "Panel") != null));
        Assert.Equal("MainMenu", Panel());
        foreach (string panel in new[] { "Lobby", "MainMenu", "Options", "MainMenu", "Credits", "MainMenu" })
        {
            Do("click Show" + panel);
            Assert.Equal(panel, Panel());
        }
    }

    [Fact]
    public void OptionsAreSavedAndRestored()
    {
        Do("click ShowOptions", "click SetVolume 0.3", "click ToggleFullscreen true");
        Assert.True(AudioListener.volume == 0.3f && Screen.fullScreen && Get<TMP_Text>("VolumeLabel").text == "Volume: 30%");
        // Index 2 of the character dropdown is expected to be Nemu, so the lobby has to select the
        // saved name when it opens.
        PlayerPrefs.SetString("SelectedCharacter", "Nemu");
        // Only after a reload can the asserted control values come from saved preferences rather
        // than from the commands above.
        Load("MainMenu");
        Do("click ShowOptions", "click ShowLobby");
        Assert.True(Get<Slider>("Volume").value == 0.3f && Get<Toggle>("Fullscreen").isOn && Get<TMP_Dropdown>("Character").value == 2);
    }

    [Fact]
    public void StartGameLoadsTheChosenMap()
    {
        // Map 1 is expected to load the Canyon scene and character index 3 to save the name Ori.
        Do("click ShowLobby", "pick Map 1", "pick Character 3", "click StartGame");
        Assert.True(SceneManager.GetActiveScene().name == "Canyon" && PlayerPrefs.GetInt("SelectedMap") == 1 && PlayerPrefs.GetString("SelectedCharacter") == "Ori");
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        int quits = 0;
        // The event is static, so this handler stays attached after the test; it counts one quit
        // from the menu and one from a race.
        Application.quitting += () => quits++;
        Do("click QuitGame");
        Race();
        Do("click QuitGame");
        Assert.Equal(2, quits);
    }

    [Fact]
    public void RaceStartsAfterTheCountdown()
    {
        // Pip, not among the four named characters, is the fifth kart.
        Do("click ShowLobby", "pick Character 4", "click StartGame", "hold Vertical=1", "wait 0.5");
        Transform kart = Find("Pip").transform;
        Vector3 spawn = Find("SpawnPoint").transform.position;
        // The camera has to follow the chosen fifth kart, Pip.
        Assert.Same(kart, Get<CameraFollow>("Main Camera").target);
        foreach (string count in new[] { "3", "2", "1", "GO!" })
        {
            // Sampled at 0.5, 1.5, 2.5 and 3.5 seconds, each count shows while the kart, though
            // driven forward, stays at its spawn point.
            Assert.True(Get<TMP_Text>("Countdown").text == count && kart.position.Equals(spawn));
            Do("wait 1");
        }
        Do("wait 0.5");
        // At 5 seconds the countdown object is gone and the held throttle has moved the kart.
        Assert.False(Find("Countdown") != null || kart.position.Equals(spawn));
    }

    [Fact]
    public void RaceEndsWithTheLastKartStanding()
    {
        Race();
        Object.Destroy(Find("AI 1"));
        Object.Destroy(Find("AI 2"));
        Do("wait 0.1");
        Assert.True(Find("WinPanel") != null && Find("LosePanel") == null && Logged("You Win!") && Cursor.lockState == CursorLockMode.None);
        // A fresh race clears the win panel; the log still holds the earlier win text, which is
        // why the second check looks for different words.
        Race();
        AIRacing ai = Get<AIRacing>("AI 1");
        Object.Destroy(Find("Dori"));
        Do("wait 0.1");
        // Losing also has to disable the remaining AI kart.
        Assert.True(Find("LosePanel") != null && Find("WinPanel") == null && Logged("You Lose!") && !ai.enabled);
    }

    [Fact]
    public void KartDrivesOnTheAxes()
    {
        Transform kart = Race();
        Assert.True(Playing("Idle"));
        Do("hold Vertical=1", "wait 1");
        // The kart faces negative x, where the camera test puts its view, so throttle has to carry
        // it below x = 15 and switch to the acceleration sound.
        Assert.True(kart.position.x < 15f && Playing("Acceleration"));
        // Steering right from facing negative x turns the nose toward positive z.
        Do("hold Vertical=1 Horizontal=1", "wait 0.3");
        Assert.True(kart.forward.z > 0.3f);
        Do("hold Vertical=-1", "wait 2");
        float yaw = kart.eulerAngles.y;
        // While reversing, steering right has to lower the yaw by over 20 degrees, the opposite of
        // the forward turn above.
        Do("hold Vertical=-1 Horizontal=1", "wait 0.3");
        Assert.True(kart.eulerAngles.y < yaw - 20f);
        // Lifted 10 units into the air, the kart has to reach a downward speed above 3 within 0.1
        // s.
        kart.position += Vector3.up * 10f;
        Do("wait 0.1");
        Assert.True(kart.GetComponent<Rigidbody>().velocity.y < -3f);
    }

    [Fact]
    public void BoostGrowsTheBubbleUpToItsLimit()
    {
        Transform kart = Race(), bubble = kart.GetComponent<KartController>().bubble.transform;
        Rigidbody body = kart.GetComponent<Rigidbody>();
        Do("hold LeftShift", "wait 0.1");
        // The bubble starts at scale 2, as the shrink test shows, so 2.4 is one growth by 1.2;
        // boosting also lowers drag to 0.5 and pushes along the kart's forward direction.
        Assert.True(bubble.localScale.x == 2.4f && body.drag == 0.5f && Playing("Boost") && Vector3.Dot(kart.forward, body.velocity) > 0.3f);
        Do("hold", "wait 0.1");
        // Releasing the key restores drag 2 and stops the boost sound.
        Assert.True(body.drag == 2f && !Playing("Boost"));
        for (int i = 0; i < 4; i++)
        {
            Do("hold LeftShift", "wait 0.1", "hold", "wait 0.1");
        }
        // Five boosts in all, yet the expected size is 2.4 × 1.2 × 1.2 = 3.456, so the last two
        // boosts meet the limit and add nothing.
        Assert.Equal(2.4f * 1.2f * 1.2f, bubble.localScale.x, 4);
    }

    [Fact]
    public void BubbleShrinksBackAfterTheDelay()
    {
        Transform bubble = Race().GetComponent<KartController>().bubble.transform;
        Do("hold LeftShift", "wait 0.1", "hold", "wait 4.5");
        // At 4.6 seconds after the boost the bubble still holds 2.4, so shrinking has not begun.
        Assert.Equal(2.4f, bubble.localScale.x);
        Do("wait 2");
        // Two seconds later it is partway down, showing a gradual shrink rather than a jump.
        Assert.InRange(bubble.localScale.x, 2.05f, 2.35f);
        Do("wait 3");
        // By 9.6 seconds it is back at its base scale of 2.
        Assert.Equal(2f, bubble.localScale.x);
    }

    [Fact]
    public void SpearBurstsABubble()
    {
        Transform kart = Race(), ai = Find("AI 1").transform;
        // An AI kart sitting at the player's position, not ahead of it, must not burst a bubble.
        ai.position = kart.position;
        Do("wait 0.1");
        Assert.False(Logged("Bubble Burst!"));
        ai.position = kart.position + kart.forward * 3f;
        Do("wait 0.05");
        // Three units straight ahead the AI kart is destroyed within 0.05 s; ai == null holds
        // because the stub's == treats destroyed objects as null.
        Assert.True(ai == null && Logged("Bubble Burst!") && Playing("Burst"));
        // The player's kart is knocked back along positive x, away from the burst ahead of it.
        Assert.True(Get<ParticleSystem>("BurstEffect").isPlaying && kart.GetComponent<Rigidbody>().velocity.x > 1f);
        Do("wait 1");
        // The effect object removes itself within a second.
        Assert.Null(Find("BurstEffect"));
    }

    [Fact]
    public void AIKartsLapTheirWaypoints()
    {
        Do("click ShowLobby", "click StartGame", "wait 0.1");
        Transform ai = Find("AI 2").transform;
        Transform[] waypoints = Enumerable.Range(0, 4).Select(i => Find("Waypoint " + i).transform).ToArray();
        Get<CameraFollow>("Main Camera").target.position = Vector3.zero;
        // Records each waypoint within 6 units of AI 2, adding an index only when it differs from
        // the last, so lingering near waypoint 2 for several samples adds a single 2.
        string passed = "0";
        // At most 300 samples of 0.1 s, 30 seconds in all, stopping once six indices are recorded.
        for (int i = 0; i < 300 && passed.Length < 6; i++)
        {
            Do("wait 0.1");
            int near = Array.FindIndex(waypoints, w => Vector3.Distance(w.position, ai.position) < 6f);
            passed += near < 0 || passed.EndsWith(near.ToString()) ? "" : near;
        }
        // A full lap, 0 through 3, then 0 and 1 again shows the route wraps around.
        Assert.Equal("012301", passed);
    }

    [Fact]
    public void CameraFollowsBehindTheKart()
    {
        // Unlocking first shows that starting the race locks the cursor.
        Cursor.lockState = CursorLockMode.None;
        Transform kart = Race(), camera = Find("Main Camera").transform;
        // The camera's resting point is 10 units along x and 5 up from the kart.
        Vector3 behind = kart.position + new Vector3(10f, 5f, 0f);
        Assert.True(Cursor.lockState == CursorLockMode.Locked && Vector3.Distance(behind, camera.position) < 0.5f && Vector3.Dot(camera.forward, (kart.position - camera.position).normalized) > 0.999f);
        // Holding the mouse axis swings the camera over 2 units toward negative z; after release
        // it has 3 s to settle back.
        Do("hold Mouse_X=1", "wait 0.5");
        Assert.True(camera.position.z < behind.z - 2f);
        Do("hold", "wait 3");
        Assert.True(Vector3.Distance(behind, camera.position) < 0.5f);
        // A jump of about 67 units, sqrt(60² + 30²), has to leave the camera within 20 units of
        // the kart and at least 2 above it.
        kart.position += new Vector3(-60f, 30f, 0f);
        Do("wait 0.05");
        Assert.True(Vector3.Distance(camera.position, kart.position) <= 20.01f && camera.position.y >= kart.position.y + 2f);
    }

    [Fact]
    public void EscapePausesAndResumes()
    {
        // Set before the race so the pause panel's slider can be seen to load the saved volume.
        PlayerPrefs.SetFloat("SavedVolume", 0.7f);
        Transform kart = Race();
        // Throttle stays held through the pause to show that a zero time scale freezes the kart.
        Do("hold Vertical=1", "press Escape");
        CanvasGroup panel = Get<CanvasGroup>("PausePanel");
        Assert.True(Time.timeScale == 0f && panel.interactable && Cursor.lockState == CursorLockMode.None && Get<Slider>("Volume").value == 0.7f);
        Vector3 paused = kart.position;
        // The pause menu's volume and fullscreen commands have to save to player prefs at once.
        Do("wait 1", "click OnVolumeChange 0.4", "click OnFullscreenToggle false");
        Assert.True(kart.position.Equals(paused) && Get<TMP_Text>("VolumeLabel").text == "Volume: 40%" && AudioListener.volume == 0.4f);
        Assert.True(PlayerPrefs.GetFloat("SavedVolume") == 0.4f && PlayerPrefs.GetInt("IsFullscreen") == 0 && !Screen.fullScreen);
        Do("press Escape", "wait 0.5");
        // Unpausing restores the time scale, hides the panel and lets the still-held throttle move
        // the kart again.
        Assert.True(Time.timeScale == 1f && Find("PausePanel") == null && !panel.interactable && !kart.position.Equals(paused));
        // Restarting brings the countdown back to 3.
        Do("click RestartLevel", "wait 0.1");
        Assert.Equal("3", Get<TMP_Text>("Countdown").text);
        Do("click GoToMainMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }
}
