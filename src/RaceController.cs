/*
 * Runs a last-car-standing race. Start spawns the player's kart from the character saved in
 * PlayerPrefs, points the camera at it and locks all controls. A coroutine then counts down and
 * unlocks them. From then on, each frame prunes destroyed cars and shows the lose panel when the
 * player's kart is gone, or the win panel when it is the only car left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class RaceController : MonoBehaviour
{
    public TMP_Text countdownText;
    public GameObject playerCarPrefab;
    public Transform playerSpawnLocation;
    /// <summary>
    /// Opponents are set in the editor; Start appends the player car, and destroyed cars are pruned
    /// during the race.
    /// </summary>
    public List<GameObject> cars;
    public GameObject winPanel;
    public GameObject losePanel;
    public CameraFollow cameraController;

    private GameObject playerCar;
    /// <summary>
    /// This flag is true only between the end of the countdown and a win or loss, and it gates the
    /// checks in Update.
    /// </summary>
    private bool raceStarted = false;

    public GameObject character1Prefab;
    public GameObject character2Prefab;
    public GameObject character3Prefab;
    public GameObject character4Prefab;
    public GameObject character5Prefab;

    private void Start()
    {
        winPanel.SetActive(false);
        losePanel.SetActive(false);

        // A missing key gives an empty string, which selects character5Prefab.
        string selectedCharacter = PlayerPrefs.GetString("SelectedCharacter");

        playerCarPrefab = GetPlayerCarPrefab(selectedCharacter);

        playerCar = Instantiate(playerCarPrefab, playerSpawnLocation.position, playerSpawnLocation.rotation);
        cars.Add(playerCar);

        cameraController.target = playerCar.transform;

        // Controls stay off through the countdown so no car moves early.
        EnableCarControls(false);
        StartCoroutine(StartCountdown());
    }

    private void Update()
    {
        if (raceStarted)
        {
            CheckRaceStatus();
        }
    }

    private IEnumerator StartCountdown()
    {
        countdownText.gameObject.SetActive(true);

        // The countdown shows 3, 2, 1 for one second each, then "GO!" for one more, so four
        // seconds in all.
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1);
        }

        countdownText.text = "GO!";
        yield return new WaitForSeconds(1);

        countdownText.gameObject.SetActive(false);

        raceStarted = true;
        EnableCarControls(true);
    }

    private void EnableCarControls(bool enable)
    {
        if (playerCar != null)
        {
            // The player prefab is expected to carry a KartController.
            playerCar.GetComponent<KartController>().enabled = enable;
        }

        foreach (var car in cars)
        {
            // Cars without AIRacing, such as the player, are skipped.
            if (car.GetComponent<AIRacing>() != null)
            {
                car.GetComponent<AIRacing>().enabled = enable;
            }
        }
    }

    private void CheckRaceStatus()
    {
        // Unity's == treats destroyed objects as null, so eliminated cars drop out here.
        cars.RemoveAll(car => car == null);

        bool playerCarExists = false;
        foreach (var car in cars)
        {
            if (car.GetComponent<KartController>() != null)
            {
                playerCarExists = true;
                break;
            }
        }

        // The loss is checked first, so the player losing their kart counts as a loss even if no
        // other car remains.
        if (!playerCarExists)
        {
            LoseRace();
            return;
        }

        // A win requires the player's kart to be the only survivor.
        if (cars.Count == 1 && cars[0] == playerCar)
        {
            WinRace();
        }
    }

    private void WinRace()
    {
        // Clearing the flag stops Update from checking again, so the result is handled once.
        raceStarted = false;
        EnableCarControls(false);
        Debug.Log("You Win!");

        winPanel.SetActive(true);

        // The cursor is shown and unlocked so the panel can be used with the mouse.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    private void LoseRace()
    {
        raceStarted = false;
        EnableCarControls(false);
        Debug.Log("You Lose!");

        losePanel.SetActive(true);

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    private GameObject GetPlayerCarPrefab(string characterName)
    {
        // Four names map to their own prefabs; any other string falls back to character5Prefab.
        return characterName switch
        {
            "Dori" => character1Prefab,
            "Leafy" => character2Prefab,
            "Nemu" => character3Prefab,
            "Ori" => character4Prefab,
            _ => character5Prefab
        };
    }
}
