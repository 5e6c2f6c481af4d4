// Stand-in for Photon Fusion 2's networked types (Fusion, Fusion.Sockets): no real network; this
// program is the host, [Networked] properties are plain properties and RPCs are plain calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Fusion
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NetworkedAttribute : Attribute
    {
    }

    [Flags]
    public enum RpcSources { StateAuthority = 1, InputAuthority = 2, All = 7 }

    public enum RpcTargets { StateAuthority = 1, InputAuthority = 2, All = 7 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub, so any caller may invoke the method and it runs
        /// once, locally; in Fusion the sources and targets limit who may send the RPC and on which
        /// peers it runs.
        /// </summary>
        public RpcAttribute(RpcSources sources = RpcSources.All, RpcTargets targets = RpcTargets.All)
        {
        }
    }

    public enum GameMode { Host, Client }

    public enum ShutdownReason { Ok, Error, GameClosed, GameNotFound, DisconnectedByPluginLogic }

    public enum NetDisconnectReason { Unknown }

    public struct PlayerRef : IEquatable<PlayerRef>
    {
        public int PlayerId { get; }
        public PlayerRef(int playerId) => PlayerId = playerId;
        public static PlayerRef None => default;
        public bool Equals(PlayerRef other) => PlayerId == other.PlayerId;
        public override bool Equals(object obj) => obj is PlayerRef other && Equals(other);
        public override int GetHashCode() => PlayerId;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.PlayerId == b.PlayerId;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.PlayerId != b.PlayerId;
    }

    public struct SceneRef
    {
        public int Index { get; private set; }
        public static SceneRef FromIndex(int index) => new SceneRef { Index = index };
    }

    /// <summary>Names a prefab; here it holds the prefab itself.</summary>
    public struct NetworkPrefabRef
    {
        internal GameObject prefab;
        public NetworkPrefabRef(GameObject prefab) => this.prefab = prefab;
    }

    public class SessionInfo
    {
        public string Name { get; internal set; }
    }

    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public SceneRef Scene;
        public NetworkSceneManagerDefault SceneManager;
    }

    public class StartGameResult
    {
        public bool Ok { get; internal set; }
        public ShutdownReason ShutdownReason { get; internal set; }
    }

    /// <summary>
    /// The class has no members in this stub; Fusion's NetworkSceneManagerDefault loads and unloads
    /// the scenes of a running session.
    /// </summary>
    public class NetworkSceneManagerDefault : MonoBehaviour
    {
    }

    public sealed class NetworkSceneAsyncOp
    {
        readonly List<Action<NetworkSceneAsyncOp>> callbacks = new List<Action<NetworkSceneAsyncOp>>();
        bool done;

        public void AddOnCompleted(Action<NetworkSceneAsyncOp> action)
        {
            if (done) action(this);
            else callbacks.Add(action);
        }

        internal void Complete()
        {
            done = true;
            foreach (Action<NetworkSceneAsyncOp> action in callbacks.ToArray()) action(this);
        }
    }

    public interface INetworkInput
    {
    }

    public sealed class NetworkInput
    {
        internal object value;
        public void Set<T>(T input) where T : struct, INetworkInput => value = input;
    }

    public struct NetworkButtons
    {
        int bits;

        public bool IsSet<T>(T button) where T : struct, Enum => (bits & Bit(button)) != 0;
        public void Set<T>(T button, bool state) where T : struct, Enum => bits = state ? bits | Bit(button) : bits & ~Bit(button);
        public bool WasPressed<T>(NetworkButtons previous, T button) where T : struct, Enum => IsSet(button) && !previous.IsSet(button);
        public bool WasReleased<T>(NetworkButtons previous, T button) where T : struct, Enum => !IsSet(button) && previous.IsSet(button);

        static int Bit<T>(T button) where T : struct, Enum => 1 << Convert.ToInt32(button);
    }

    public struct TickTimer
    {
        int target;
        bool running;

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds) =>
            new TickTimer { running = true, target = runner.Tick + (int)Math.Ceiling(delayInSeconds / runner.DeltaTime - 1e-4) };

        public bool Expired(NetworkRunner runner) => running && runner.Tick >= target;
    }

    /// <summary>Snapshots a behaviour's [Networked] properties; DetectChanges yields the names changed
    /// since the last call and takes the new values.</summary>
    public class ChangeDetector
    {
        public enum Source { SimulationState }

        readonly Dictionary<string, object> snapshot = new Dictionary<string, object>();

        internal ChangeDetector(NetworkBehaviour behaviour) => Take(behaviour);

        public IEnumerable<string> DetectChanges(NetworkBehaviour behaviour, bool copyChanges = false)
        {
            List<string> changed = Networked(behaviour)
                .Where(p => !Equals(snapshot[p.Name], p.GetValue(behaviour)))
                .Select(p => p.Name).ToList();
            Take(behaviour);
            return changed;
        }

        void Take(NetworkBehaviour behaviour)
        {
            foreach (PropertyInfo p in Networked(behaviour)) snapshot[p.Name] = p.GetValue(behaviour);
        }

        static IEnumerable<PropertyInfo> Networked(NetworkBehaviour behaviour)
        {
            for (Type t = behaviour.GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (p.IsDefined(typeof(NetworkedAttribute))) yield return p;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        [NonSerialized] internal NetworkRunner runner;
        [NonSerialized] internal List<NetworkBehaviour> behaviours = new List<NetworkBehaviour>();
        public PlayerRef InputAuthority { get; internal set; }
        public bool HasStateAuthority => runner != null && runner.IsServer;
        public bool HasInputAuthority => runner != null && InputAuthority != PlayerRef.None && InputAuthority == runner.LocalPlayer;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] internal NetworkObject networkObject;

        public NetworkObject Object => networkObject;
        public NetworkRunner Runner => networkObject?.runner;
        public bool HasStateAuthority => networkObject != null && networkObject.HasStateAuthority;
        public bool HasInputAuthority => networkObject != null && networkObject.HasInputAuthority;

        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }
        public virtual void FixedUpdateNetwork() { }
        public virtual void Render() { }

        public T? GetInput<T>() where T : struct, INetworkInput => Runner?.InputOf(networkObject.InputAuthority) is T input ? input : (T?)null;

        /// <summary>
        /// The source argument is ignored in this stub, so the detector always compares the
        /// properties' current values; in Fusion the source chooses which state buffer is read.
        /// </summary>
        public ChangeDetector GetChangeDetector(ChangeDetector.Source source) => new ChangeDetector(this);
    }

    public class HostMigrationToken
    {
    }

    public class SimulationMessagePtr
    {
    }

    public struct ReliableKey
    {
    }

    public static class NetworkRunnerCallbackArgs
    {
        public class ConnectRequest
        {
        }
    }

    public interface INetworkRunnerCallbacks
    {
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);
        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
    }
}

namespace Fusion.Sockets
{
    public struct NetAddress
    {
    }

    public enum NetConnectFailedReason { Timeout }
}
