/*
 * Starts a Photon Fusion session as host or client when the UI asks, and first logs the player
 * into a positional Vivox voice channel named after the room. After that it receives the runner's
 * callbacks. On the server it spawns one character per joining player and keeps two dictionaries
 * keyed by PlayerRef, one for the network object and one for its PlayerMovement; the query
 * methods, the all-dead check and the scene reload all read them. Connection, shutdown and start
 * failures become text raised through OnError, and a successful start raises OnConnected. When no
 * player is left alive and free, a three-second coroutine reloads the scene and respawns everyone.
 */
using Fusion;
using Fusion.Sockets;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.SceneManagement;


public class BasicSpawner : MonoBehaviour, INetworkRunnerCallbacks
{
    //singleton
    public static BasicSpawner Instance;
    /// <summary>
    /// Prefab spawned for every player, both on join and on scene reload.
    /// </summary>
    [SerializeField] private NetworkPrefabRef _playerPrefab;

    /// <summary>
    /// Added to this GameObject by StartGame and null until then, which is what IsRunning reports.
    /// GetRoomCode, ReloadScene and GetRunner use it directly, so they expect StartGame to have
    /// run.
    /// </summary>
    private NetworkRunner _runner;
    /// <summary>
    /// Together with restartRoutine, stops CheckIfAllPlayersAreDead from starting a second restart
    /// while one is pending.
    /// </summary>
    bool restartingScene;
    Coroutine restartRoutine;

    string roomName;

    /// <summary>
    /// Keeps the first spawner as Instance; any later one destroys its whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    

    
    public void OnConnectedToServer(NetworkRunner runner)
    {

    }

    public void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason)
    {
        
                // Passes the Fusion failure reason on to OnError subscribers.
                OnError?.Invoke("CANNOT JOIN ROOM: " + reason);
    }


    public void OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason)
    {
        Debug.Log("Disconnected from server: " + reason.ToString());
        OnError?.Invoke("DISCONNECTED: " + reason);


    }

    public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
    {
        

            // Concatenating with an empty string turns the enum into its name, so listeners get
            // the bare reason text.
            OnError?.Invoke("" + shutdownReason);
        
    }

    public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token)
    {
    }

    public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data)
    {
    }

    /// <summary>
    /// A host migration is treated as the host leaving and is only reported.
    /// </summary>
    public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken)
    {
        Debug.Log("Disconnecting");

        OnError?.Invoke("HOST DISCONNECTED");
    }

    public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input)
    {
    }

    public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
    {
    }

    public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
    {
    }

    /// <summary>
    /// Both dictionaries share the same keys: entries are added and removed together in
    /// OnPlayerJoined and OnPlayerLeft and overwritten together in ReloadScene.
    /// </summary>
    private Dictionary<PlayerRef, NetworkObject> _spawnedCharacters = new Dictionary<PlayerRef, NetworkObject>();
    private Dictionary<PlayerRef, PlayerMovement> _spawnedMovers = new Dictionary<PlayerRef, PlayerMovement>();

    /// <summary>
    /// Linear scan for the closest living player; hidden players are skipped only when returnHidden
    /// is false. Returns null when there are no players or all are dead. For example, living
    /// players at distances 3 and 8 give the one at 3.
    /// </summary>
    public Transform GetNearestPlayer(Vector3 position, bool returnHidden = true)
    {
        float minDist = float.MaxValue;
        Transform closest = null;

        foreach (var kv in _spawnedCharacters)
        {
            if (!_spawnedMovers[kv.Key].IsDead)
            {
                if (returnHidden || !_spawnedMovers[kv.Key].Hidden)
                {
                    float dist = (position - kv.Value.transform.position).magnitude;
                    if (dist < minDist)
                    {
                        closest = kv.Value.transform;
                        minDist = dist;
                    }
                }
            }
        }

        return closest;
    }



    /// <summary>
    /// Only the server spawns. The character gets input authority for the joining player, and both
    /// lookups are filled so later queries can find its PlayerMovement.
    /// </summary>
    public void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
    {
        if (runner.IsServer)
        {
            Vector3 spawnPos = new Vector3(0, 0, -10.5f);
            NetworkObject spawnedCharacter = runner.Spawn(_playerPrefab, spawnPos, Quaternion.identity, player);
            _spawnedCharacters.Add(player, spawnedCharacter);
            _spawnedMovers.Add(player, spawnedCharacter.GetComponent<PlayerMovement>());
        }
    }

    public bool IsRunning()
    {
        return _runner != null;
    }

    public string GetRoomCode()
    {
        return _runner.SessionInfo.Name;
    }

    /// <summary>
    /// Any carried object is dropped before the character is despawned, and both lookups are
    /// cleared together. A player without an entry, such as on a client, is ignored.
    /// </summary>
    public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
    {
        if (_spawnedCharacters.TryGetValue(player, out NetworkObject networkObject))
        {
            PlayerCarry carry = networkObject.GetComponent<PlayerCarry>();
            if (carry.IsCarrying()) carry.RequestDrop();
            runner.Despawn(networkObject);
            _spawnedCharacters.Remove(player);
            _spawnedMovers.Remove(player);
        }
    }
    public void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress) { }
    public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, ArraySegment<byte> data) { }
    public void OnSceneLoadDone(NetworkRunner runner) { }
    public void OnSceneLoadStart(NetworkRunner runner) { }
    public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList) { }
    public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }
    

    /// <summary>
    /// This is async void, so callers get control back at the first await, and every outcome is
    /// reported through OnConnected or OnError rather than a return value. Voice login happens
    /// first, and if it fails only a message is shown, so the Fusion session is still started.
    /// </summary>
    private async void StartGame(GameMode mode, string roomName = "teheeRoom", string nickName = "DEFAULT")
    {
        //create the fusion runner and plop it on the basic spawner
        _runner = gameObject.AddComponent<NetworkRunner>();
        _runner.ProvideInput = true;
        // The session is started on whatever scene is active now, identified by its build index.
        var scene = SceneRef.FromIndex(SceneManager.GetActiveScene().buildIndex);

        var voiceLogin = new LoginOptions
        {
            DisplayName = "Dr "+ToTitleCase(nickName),
            EnableTTS = true
        };

        Debug.Log("Logging into vivox as  " + voiceLogin.DisplayName);

        try
        {
            await VivoxService.Instance.LoginAsync(voiceLogin);

            //join 3d channel
            Channel3DProperties properties = new Channel3DProperties(
                125,
                7,
                0.98f,
                AudioFadeModel.ExponentialByDistance
            );

            // The voice channel is named after the room, so players in the same session share one
            // positional channel carrying text and audio.
            await VivoxService.Instance.JoinPositionalChannelAsync(roomName, ChatCapability.TextAndAudio, properties);
            MessageHandler.EnqueueMessage("Proximity voice chat connected", 2, Color.green);
        }
        catch (Exception)
        {
            MessageHandler.EnqueueMessage($"Proximity Voice Failed: try restarting in game, or try later..", 4, Color.red);
        }
        
        try
        {
            // Exceptions thrown here are caught below and reported as ShutdownReason.Error with
            // the exception message; a non-Ok result is reported with its own shutdown reason.
            StartGameResult result = await _runner.StartGame(new StartGameArgs()
            {
                GameMode = mode,
                SessionName = roomName,
                Scene = scene,
                SceneManager = gameObject.AddComponent<NetworkSceneManagerDefault>()
            });

            if (result.Ok)
            {

                // On success, listeners are told first. Then this spawner is registered for runner
                // callbacks, and a LocalNickname component records the formatted name.
                OnConnected?.Invoke();

                _runner.AddCallbacks(this);

                var nick = "Dr " + ToTitleCase(nickName);

                gameObject.AddComponent<LocalNickname>().NickName = nick;
            }
            else
            {
                HandleFailure(result.ShutdownReason);

            }
        }
        catch (Exception e)
        {

            HandleFailure(ShutdownReason.Error, e.Message);
        }
    }

    /// <summary>
    /// Splits on spaces, hyphens and underscores and drops empty pieces. Each piece gets its first
    /// letter capitalised and the rest lowercased, and the pieces are joined with single spaces.
    /// For example, "jOHN__smith-x" becomes "John Smith X". Null or empty input is returned
    /// unchanged.
    /// </summary>
    public static string ToTitleCase(string nickname)
    {
        if (string.IsNullOrEmpty(nickname))
            return nickname;

        // Split by space, hyphen, and underscore
        string[] words = nickname.Split(new[] { ' ', '-', '_' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < words.Length; i++)
        {
            words[i] = char.ToUpper(words[i][0]) + words[i].Substring(1).ToLower();
        }

        return string.Join(" ", words);
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Both events start with an empty delegate, so raising them with no subscribers does nothing.
    /// </summary>
    public event Action<string> OnError = delegate { };
    public event Action OnConnected = delegate { };

    /// <summary>
    /// Maps the common shutdown reasons to readable messages. additionalInfo is only shown for
    /// Error, and any other reason is sent as its enum name.
    /// </summary>
    private void HandleFailure(ShutdownReason reason, string additionalInfo = "")
    {
        Debug.Log($"Failed to start game: {reason} {additionalInfo}");

        switch (reason)
        {
            case ShutdownReason.GameClosed:
                OnError?.Invoke("CANNOT JOIN ROOM: Room closed.");
                break;
            case ShutdownReason.Error:
                OnError?.Invoke("CANNOT JOIN ROOM: Exception occurred. " + additionalInfo);
                break;
            case ShutdownReason.GameNotFound:
                OnError?.Invoke("CANNOT JOIN ROOM: Room not found.");
                break;
            default:
                OnError?.Invoke("CANNOT JOIN ROOM: " + reason);
                break;
            
        }
    }



    /// <summary>
    /// Builds a room code from uppercase letters, three by default, which gives 26^3 = 17,576
    /// possible codes. A new System.Random is created for each call.
    /// </summary>
    string GenerateRandomString(int length = 3)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; // Allowed characters
        char[] stringChars = new char[length];
        System.Random random = new System.Random();

        for (int i = 0; i < length; i++)
        {
            stringChars[i] = chars[random.Next(chars.Length)];
        }

        return new string(stringChars);
    }

    //application ui calls this
    public string StartGameAsHost(string nickName)
    {
        // The code is returned right away while StartGame is still running, so the caller can show
        // it before the session exists; later failures arrive through OnError.
        roomName = GenerateRandomString();
        StartGame(GameMode.Host, roomName, nickName);
        return roomName;
    }
    

    //application ui calls this
    public void StartGameAsClient(string roomToJoin, string nickName)
    {
        StartGame(GameMode.Client, roomToJoin,nickName);
    }

    


    /// <summary>
    /// Returns as soon as one player is alive and has nothing to follow. Otherwise every player is
    /// dead or following something, and a single delayed restart begins. With no movers at all the
    /// loop is empty and the restart also begins.
    /// </summary>
    public void CheckIfAllPlayersAreDead()
    {
        foreach (var kv in _spawnedMovers)
        {
            if (!kv.Value.IsDead && !kv.Value.HasObjectToFollow())
                return;
        }
        if (!restartingScene && restartRoutine == null)
        {
            MessageHandler.EnqueueMessage("MISSION FAILED", 2, Color.red);
            restartRoutine = StartCoroutine(DelayedRestart());
        }


        
    }

    /// <summary>
    /// Adds up scaled frame time until it reaches three seconds, then reloads. The flags are
    /// cleared as soon as ReloadScene returns, which is once the unload has been requested rather
    /// than after the reload finishes.
    /// </summary>
    IEnumerator DelayedRestart()
    {
        restartingScene = true;
        float time = 0f;
        while (time < 3f)
        {
            time += Time.deltaTime;
            yield return null;
        }
        ReloadScene();
        restartingScene = false;
        restartRoutine = null;

    }

    /// <summary>
    /// Wraps the index with modulo; for example, three players and index 4 give the second entry.
    /// The order is the dictionary's enumeration order.
    /// </summary>
    public NetworkObject GetNextPlayer(int index)
    {
        if (_spawnedCharacters.Count == 0) return null;
        index = index % _spawnedCharacters.Count;
        return _spawnedCharacters.Values.ElementAt(index);
    }

    public PlayerMovement[] GetPlayerMovers()
    {
        return _spawnedMovers.Values.ToArray();
    }

    /// <summary>
    /// Unloads the active scene through the runner and, once that completes, loads the same build
    /// index additively and makes it active again. It then spawns a new character at the start
    /// position for every player in the dictionary and replaces both lookup entries.
    /// </summary>
    public void ReloadScene()
    {
        // Get the current scene index
        int currentSceneIndex = SceneManager.GetActiveScene().buildIndex;
        SceneRef scene = SceneRef.FromIndex(currentSceneIndex);

        _runner.UnloadScene(scene).AddOnCompleted(unloadAction =>
        {
            var loadOp = _runner.LoadScene(scene, LoadSceneMode.Additive);

            loadOp.AddOnCompleted(loadAction =>
            {
                Scene loadedScene = SceneManager.GetSceneByBuildIndex(currentSceneIndex);
                if (loadedScene.IsValid())
                {
                    SceneManager.SetActiveScene(loadedScene);
                }

                for (int i = 0; i < _spawnedCharacters.Keys.Count; i++)
                {

                    var player = _spawnedCharacters.Keys.ToArray()[i];

                    Vector3 spawnPos = new Vector3(0, 0, -10.5f);
                    NetworkObject spawnedCharacter = _runner.Spawn(_playerPrefab, spawnPos, Quaternion.identity, player);
                    _spawnedCharacters[player] = spawnedCharacter;
                    _spawnedMovers[player] = spawnedCharacter.GetComponent<PlayerMovement>();
                }
            });
        });
    }

    public NetworkRunner GetRunner()
    {
        return _runner;
    }

    #region SpawnerInput
    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
    }

    #endregion
}
