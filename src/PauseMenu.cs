/*
 * In-race pause menu opened and closed with Escape. Pausing sets Time.timeScale to 0, which stops
 * FixedUpdate-driven movement, shows the panel and unlocks the cursor. Volume and fullscreen share
 * the "SavedVolume" and "IsFullscreen" keys with MenuManager, so changes made in either menu carry
 * over.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class PauseMenu : MonoBehaviour
{
    [Header("UI References")]
    public GameObject pauseMenuPanel;
    public Slider volumeSlider;
    public TMP_Text volumeLabel;
    public Toggle fullscreenToggle;

    private bool isPaused = false;
    public float savedVolume;

    private void Start()
    {
        // Saved settings are applied before the panel is hidden.
        LoadPlayerPreferences();
        pauseMenuPanel.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!isPaused) PauseGame();
            else ResumeGame();
        }
    }

    public void PauseGame()
    {
        isPaused = true;
        // A time scale of 0 stops physics steps, so karts and AI freeze, but Update still runs, so
        // Escape can still resume.
        Time.timeScale = 0f;
        pauseMenuPanel.SetActive(true);
        SetUIInteractable(true);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;
        pauseMenuPanel.SetActive(false);
        SetUIInteractable(false);
    }

    public void OnVolumeChange(float newVolume)
    {
        PlayerPrefs.SetFloat("SavedVolume", newVolume);
        PlayerPrefs.Save();

        AudioListener.volume = newVolume;

        if (volumeLabel != null)
        {
            volumeLabel.text = string.Format("Volume: {0:F0}%", newVolume * 100f);
        }
    }

    public void OnFullscreenToggle(bool isFullscreen)
    {
        SetFullscreen(isFullscreen);

        PlayerPrefs.SetInt("IsFullscreen", isFullscreen ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void SetFullscreen(bool isFullscreen)
    {
        Screen.fullScreen = isFullscreen;
    }

    public void GoToMainMenu()
    {
        // Time.timeScale is global and survives scene loads, so it is reset to 1 before loading or
        // the next scene would start frozen. The scene has to be named "MainMenu".
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void RestartLevel()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void SetUIInteractable(bool isInteractable)
    {
        // Without a CanvasGroup on the panel, only its active state changes and interactivity is
        // left as it is.
        CanvasGroup canvasGroup = pauseMenuPanel.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.interactable = isInteractable;
            canvasGroup.blocksRaycasts = isInteractable;
        }
    }

    private void LoadPlayerPreferences()
    {
        // This keeps only the loaded value; OnVolumeChange does not update this field.
        savedVolume = PlayerPrefs.GetFloat("SavedVolume", 1f);
        volumeSlider.value = savedVolume;
        AudioListener.volume = savedVolume;

        // A missing key reads as 0, which means windowed.
        bool isFullscreen = PlayerPrefs.GetInt("IsFullscreen") == 1;
        fullscreenToggle.isOn = isFullscreen;
        SetFullscreen(isFullscreen);
    }
}
