/*
 * Main menu controller that switches between the menu, lobby, options and credits panels, and
 * starts a race. The chosen map index and character name are saved to PlayerPrefs, and the scene
 * is then loaded by the map option's text. Volume and fullscreen settings are saved under the same
 * keys PauseMenu reads. Start shows the main menu and then applies the saved settings to the UI
 * and the engine.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    [Header("UI Panels")]
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject lobbyPanel;
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject creditsPanel;

    [Header("Lobby Settings")]
    [SerializeField] private TMP_Dropdown mapDropdown;
    [SerializeField] private TMP_Dropdown characterDropdown;

    [Header("Options Settings")]
    [SerializeField] private Slider volumeSlider;
    [SerializeField] private Toggle fullscreenToggle;
    [SerializeField] private TMP_Text volumeLabel;

    private void Start()
    {
        ShowMainMenu();
        LoadPlayerPreferences();
    }

    public void ShowMainMenu()
    {
        mainMenuPanel.SetActive(true);
        lobbyPanel.SetActive(false);
        optionsPanel.SetActive(false);
        creditsPanel.SetActive(false);
    }

    public void ShowLobby()
    {
        // Only the main menu is hidden here. The sub-panels are all turned off together only in
        // ShowMainMenu, so returning from any sub-panel has to go through ShowMainMenu.
        mainMenuPanel.SetActive(false);
        lobbyPanel.SetActive(true);
    }

    public void ShowOptions()
    {
        mainMenuPanel.SetActive(false);
        optionsPanel.SetActive(true);
    }

    public void ShowCredits()
    {
        mainMenuPanel.SetActive(false);
        creditsPanel.SetActive(true);
    }

    public void StartGame()
    {
        int selectedMapIndex = mapDropdown.value;
        // The option's text is used as the scene name, so each map entry has to match the name of
        // a scene that can be loaded.
        string selectedMap = mapDropdown.options[selectedMapIndex].text;
        string selectedCharacter = characterDropdown.options[characterDropdown.value].text;

        PlayerPrefs.SetInt("SelectedMap", selectedMapIndex);
        PlayerPrefs.SetString("SelectedCharacter", selectedCharacter);

        SceneManager.LoadScene(selectedMap);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void SetVolume(float newVolume)
    {
        AudioListener.volume = newVolume;

        PlayerPrefs.SetFloat("SavedVolume", newVolume);
        PlayerPrefs.Save();

        if (volumeLabel != null)
        {
            // F0 rounds to a whole percent. For example, 0.754 is shown as "Volume: 75%".
            volumeLabel.text = string.Format("Volume: {0:F0}%", newVolume * 100f);
        }
    }

    public void ToggleFullscreen(bool isFullscreen)
    {
        Screen.fullScreen = isFullscreen;
        PlayerPrefs.SetInt("IsFullscreen", isFullscreen ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void LoadPlayerPreferences()
    {
        // With no saved value the volume defaults to full (1). Setting the slider and then calling
        // SetVolume updates both the UI and the audio, and writes the value back to PlayerPrefs.
        float savedVolume = PlayerPrefs.GetFloat("SavedVolume", 1f);
        volumeSlider.value = savedVolume;
        SetVolume(savedVolume);

        // GetInt returns 0 when the key is missing, so the first launch starts windowed.
        bool isFullscreen = PlayerPrefs.GetInt("IsFullscreen") == 1;
        fullscreenToggle.isOn = isFullscreen;
        ToggleFullscreen(isFullscreen);

        string savedCharacter = PlayerPrefs.GetString("SelectedCharacter", characterDropdown.options[0].text);
        // If the saved name no longer matches any option, FindIndex returns -1 and the dropdown
        // keeps its current value.
        int characterIndex = characterDropdown.options.FindIndex(option => option.text == savedCharacter);
        if (characterIndex >= 0)
        {
            characterDropdown.value = characterIndex;
        }
    }
}
