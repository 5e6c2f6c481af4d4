/*
 * Drives the menu, pause and error screens around a shared BasicSpawner. Start reuses the existing
 * spawner or creates one from the networkManager prefab and subscribes to its error and connect
 * events. The host and join buttons validate the input, then start the spawner and show a loading
 * line. OnConnected clears that line, which enables Escape pausing, while ShowError brings the
 * menu back with a free cursor.
 */
using System;

using JetBrains.Annotations;

using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject mainMenuButtons;
    [SerializeField]
    private GameObject mainMenu;
    [SerializeField]
    private TextMeshProUGUI loadingRoom;
    [SerializeField]
    private TMP_InputField inputField;
    [SerializeField]
    private TMP_InputField playerName;

    private BasicSpawner spawner;

    [SerializeField]
    private TextMeshProUGUI roomCodeText;
    [SerializeField]
    private TextMeshProUGUI errorText;
    [SerializeField]
    private GameObject pauseMenu;
    [SerializeField]
    private GameObject networkManager;
    [SerializeField]
    private GameObject restartButton;

    private bool isPaused = false;
    
    public static MainMenu Instance;

    [SerializeField] private GameObject spectatePrompt;
    private void Awake() {
        // A second instance only logs, and Instance keeps pointing at the first one.
        if (Instance == null) {
            Instance = this;
        } else if (Instance != this) {
            Debug.Log("Killing self");
        }
    }

    private void Start() {
        // When the spawner outlives a scene reload it is reused, and this menu subscribes to it
        // again.
        if (BasicSpawner.Instance == null)
        {
            CreateNetrunner();
        }
        else
        {
            spawner = BasicSpawner.Instance.GetComponent<BasicSpawner>();
            spawner.OnError += ShowError;
            spawner.OnConnected += OnConnected;
        }

        // If a session is already running, such as after a reload, the menu is skipped and only
        // the room code is shown.
        if (BasicSpawner.Instance != null && BasicSpawner.Instance.IsRunning()) {
            mainMenuButtons.SetActive(false);
            roomCodeText.text = "ROOM: " + BasicSpawner.Instance.GetRoomCode();
        }
    }

    private void CreateNetrunner() {
         spawner = Instantiate(networkManager).GetComponent<BasicSpawner>();
         spawner.OnError += ShowError;
         spawner.OnConnected += OnConnected;
    }
    public void Quit()
    {
        Application.Quit();
    }

    public void ShowSpectatePrompt() {
        spectatePrompt.SetActive(true);
    }
    
    public void DisableSpectatePrompt() {
        spectatePrompt.SetActive(false);
    }

    public void Unpause() {
        isPaused = false;
        
        pauseMenu.SetActive(isPaused);
        Cursor.visible = isPaused;
        // Paused means the cursor is visible and free; unpaused means it is hidden and locked for
        // play.
        Cursor.lockState = isPaused ? CursorLockMode.None : CursorLockMode.Locked;
    }

    public void TogglePause() {
        isPaused = !isPaused;
        pauseMenu.SetActive(isPaused);
        Cursor.visible = isPaused;
        Cursor.lockState = isPaused ? CursorLockMode.None : CursorLockMode.Locked;
    }

    void Update() {
        // Escape works only in game: the buttons are hidden and the loading text is empty, which
        // happens once OnConnected clears it.
        if (!mainMenuButtons.activeSelf && loadingRoom.text.Equals("")) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                TogglePause();
                
            }
        }
    }
    
    public void DisableRestart() {
        restartButton.SetActive(false);
    }

    private void OnDestroy() {
        // Unsubscribing keeps the spawner from calling back into a destroyed menu; clearing
        // Instance lets the next menu register.
        spawner.OnError -= ShowError;
        spawner.OnConnected -= OnConnected;
        Instance = null;
    }

    public void StartGameAsHost() {
        errorText.text = "";
        if (playerName.text.Equals("")) {
            errorText.text += "PLAYER NAME REQUIRED";
        }

        if (playerName.text.Equals("")) {
            return;
        }

        if (spawner == null) {
            CreateNetrunner();
        }
        
        // The spawner returns the room code, which is shown until OnConnected or ShowError clears
        // the loading line.
        string roomCode = spawner.StartGameAsHost(playerName.text);
        mainMenuButtons.SetActive(false);
        roomCodeText.text = "ROOM: " + roomCode;
        loadingRoom.text = "CREATING ROOM: " + roomCode;
        errorText.text = "";
    }

    public void StartGameAsClient() {
        errorText.text = "";
        if (playerName.text.Equals(""))
        {
            errorText.text += "PLAYER NAME REQUIRED\n";
        }

        if (inputField.text.Equals(""))
        {
            errorText.text += "ROOM CODE REQUIRED";
        }
        
        // Both checks run before returning, so a user missing both fields sees both messages on
        // separate lines.
        if (playerName.text.Equals("") || inputField.text.Equals(""))
        {
            return;
        }

        if (spawner == null) {
            CreateNetrunner();
        }

        // The room code is upper-cased for the spawner but displayed as typed.
        spawner.StartGameAsClient(inputField.text.ToUpper(), playerName.text);
        mainMenuButtons.SetActive(false);
        roomCodeText.text = "ROOM: " + inputField.text;
        loadingRoom.text = "JOINING ROOM: " + inputField.text;
        errorText.text = "";
    }

    public void Reload() {
        BasicSpawner.Instance.ReloadScene();
    }

    private void ShowError(String errorMessage) {
        // This message reloads the scene, yet the lines below still run on the current menu.
        if (errorMessage.Equals("DisconnectedByPluginLogic")) {
            SceneManager.LoadScene("Main Scene");
        }

        mainMenuButtons.SetActive(true);
        loadingRoom.text = "";
        errorText.text = errorMessage;
        
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    private void OnConnected() {
        loadingRoom.text = "";
    }
}
