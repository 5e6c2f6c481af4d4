// Stand-in for Photon Fusion 2's NetworkRunner (Fusion): host mode in one process. A hosted room
// opens in a registry of rooms; a client joins a room open there. Each frame is one tick: input is
// gathered, FixedUpdateNetwork runs where this peer has authority, then Render runs on all.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkRunner : MonoBehaviour
    {
        static readonly Dictionary<string, NetworkRunner> rooms = new Dictionary<string, NetworkRunner>();

        [NonSerialized] readonly List<INetworkRunnerCallbacks> callbacks = new List<INetworkRunnerCallbacks>();
        [NonSerialized] readonly List<NetworkObject> objects = new List<NetworkObject>();
        [NonSerialized] readonly List<Action> nextTick = new List<Action>();
        [NonSerialized] readonly Dictionary<PlayerRef, object> inputs = new Dictionary<PlayerRef, object>();
        [NonSerialized] int lastPlayer;

        public bool ProvideInput { get; set; }
        public bool IsServer { get; private set; }
        public bool IsRunning { get; private set; }
        public PlayerRef LocalPlayer { get; private set; }
        public SessionInfo SessionInfo { get; } = new SessionInfo();
        public int Tick { get; private set; }
        /// <summary>
        /// Fusion derives the tick length from the configured simulation tick rate; here it is
        /// Unity's fixed time step.
        /// </summary>
        public float DeltaTime => Time.fixedDeltaTime;

        public async Task<StartGameResult> StartGame(StartGameArgs args)
        {
            await EngineHost.NextFrame();
            bool open = rooms.ContainsKey(args.SessionName);
            if (args.GameMode == GameMode.Client && !open)
            {
                Destroy(gameObject);
                return new StartGameResult { ShutdownReason = ShutdownReason.GameNotFound };
            }
            if (args.GameMode == GameMode.Host) rooms[args.SessionName] = this;
            IsServer = args.GameMode == GameMode.Host;
            IsRunning = true;
            SessionInfo.Name = args.SessionName;
            LocalPlayer = NewPlayer();
            DontDestroyOnLoad(gameObject);
            EngineHost.NetworkTick += Step;
            SpawnSceneObjects();
            PlayerRef local = LocalPlayer;
            nextTick.Add(() => callbacks.ToList().ForEach(c => c.OnPlayerJoined(this, local)));
            return new StartGameResult { Ok = true, ShutdownReason = ShutdownReason.Ok };
        }

        public void AddCallbacks(params INetworkRunnerCallbacks[] newCallbacks) => callbacks.AddRange(newCallbacks);
        public void RemoveCallbacks(params INetworkRunnerCallbacks[] oldCallbacks) => callbacks.RemoveAll(oldCallbacks.Contains);

        public NetworkObject Spawn(NetworkPrefabRef prefabRef, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null)
        {
            NetworkObject spawned = EngineHost.Instantiate(prefabRef.prefab, position, rotation).GetComponent<NetworkObject>();
            spawned.InputAuthority = inputAuthority ?? PlayerRef.None;
            Attach(spawned);
            return spawned;
        }

        public void Despawn(NetworkObject networkObject)
        {
            if (!objects.Remove(networkObject)) return;
            foreach (NetworkBehaviour b in networkObject.behaviours) b.Despawned(this, false);
            Destroy(networkObject.gameObject);
        }

        public NetworkSceneAsyncOp LoadScene(SceneRef sceneRef, LoadSceneMode loadSceneMode)
        {
            var op = new NetworkSceneAsyncOp();
            nextTick.Add(() =>
            {
                SceneManager.LoadNow(sceneRef.Index, loadSceneMode);
                SpawnSceneObjects();
                op.Complete();
            });
            return op;
        }

        public NetworkSceneAsyncOp UnloadScene(SceneRef sceneRef)
        {
            var op = new NetworkSceneAsyncOp();
            nextTick.Add(() =>
            {
                Scene scene = SceneManager.GetSceneByBuildIndex(sceneRef.Index);
                foreach (NetworkObject o in objects.Where(o => o.gameObject.scene == scene.data).ToArray()) Despawn(o);
                SceneManager.Unload(scene.data);
                op.Complete();
            });
            return op;
        }

        internal object InputOf(PlayerRef player) => inputs.TryGetValue(player, out object input) ? input : null;

        void SpawnSceneObjects()
        {
            foreach (NetworkObject o in EngineHost.FindAll<NetworkObject>().Where(o => o.runner == null && o.gameObject.scene != EngineHost.DontDestroy))
                Attach(o);
        }

        void Attach(NetworkObject networkObject)
        {
            networkObject.runner = this;
            networkObject.behaviours = networkObject.GetComponentsInChildren<NetworkBehaviour>()
                .Where(b => b.gameObject.GetComponentInParent<NetworkObject>() == networkObject).ToList();
            objects.Add(networkObject);
            foreach (NetworkBehaviour b in networkObject.behaviours)
            {
                b.networkObject = networkObject;
                Guard(b.Spawned);
            }
        }

        void Step()
        {
            Tick++;
            foreach (Action action in nextTick.ToArray())
            {
                nextTick.Remove(action);
                Guard(action);
            }
            inputs.Clear();
            if (ProvideInput && IsRunning)
            {
                var input = new NetworkInput();
                foreach (INetworkRunnerCallbacks c in callbacks.ToArray()) c.OnInput(this, input);
                inputs[LocalPlayer] = input.value;
            }
            foreach (NetworkObject o in objects.ToArray())
                if (o != null && (o.HasStateAuthority || o.HasInputAuthority))
                    foreach (NetworkBehaviour b in o.behaviours.Where(b => b.isActiveAndEnabled).ToArray()) Guard(b.FixedUpdateNetwork);
            foreach (NetworkObject o in objects.ToArray())
                if (o != null)
                    foreach (NetworkBehaviour b in o.behaviours.Where(b => b.isActiveAndEnabled).ToArray()) Guard(b.Render);
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                EngineHost.LogException(e);
            }
            EngineHost.Flush();
        }

        PlayerRef NewPlayer() => new PlayerRef(++lastPlayer);

        void Shutdown(ShutdownReason reason)
        {
            IsRunning = false;
            EngineHost.NetworkTick -= Step;
            foreach (INetworkRunnerCallbacks c in callbacks.ToArray()) c.OnShutdown(this, reason);
            Destroy(gameObject);
        }

        void OnDestroy() => EngineHost.NetworkTick -= Step;

        internal static void ClearRooms() => rooms.Clear();

        /// <summary>Host side: a room of that code is open on another machine.</summary>
        public static void OpenRoomElsewhere(string code) => rooms[code] = null;

        /// <summary>Host side: the room ends; a client of it here is shut down.</summary>
        public static void EndRoom(string code)
        {
            rooms.Remove(code);
            foreach (NetworkRunner r in EngineHost.FindAll<NetworkRunner>().Where(r => r.IsRunning && !r.IsServer && r.SessionInfo.Name == code).ToArray())
                r.Shutdown(ShutdownReason.DisconnectedByPluginLogic);
        }

        /// <summary>Host side: another machine's player joins this hosted room; it sends no input.</summary>
        public PlayerRef JoinPeer()
        {
            // Fusion's NetworkRunner has no such methods. Remote players exist here only by
            // raising the join and leave callbacks directly.
            PlayerRef peer = NewPlayer();
            foreach (INetworkRunnerCallbacks c in callbacks.ToArray()) c.OnPlayerJoined(this, peer);
            return peer;
        }

        /// <summary>Host side: that player leaves.</summary>
        public void LeavePeer(PlayerRef peer)
        {
            foreach (INetworkRunnerCallbacks c in callbacks.ToArray()) c.OnPlayerLeft(this, peer);
        }
    }
}
