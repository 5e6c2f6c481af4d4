// Stand-in for the input of Photon Fusion's Starter sample (Starter.Shooter): on the input authority
// it reads keys and mouse each frame and hands them to the runner as that player's input.
using System;
using Fusion;
using UnityEngine;

namespace Starter.Shooter
{
    public enum EInputButton { Jump, Fire, Run, Interact }

    public struct GameplayInput : INetworkInput
    {
        public Vector2 LookRotation;
        public Vector2 MoveDirection;
        public NetworkButtons Buttons;
    }

    public class PlayerInput : NetworkBehaviour, INetworkRunnerCallbacks
    {
        const float LookSensitivity = 1f;
        [NonSerialized] GameplayInput input;

        /// <summary>The buttons of the previous tick, while the player's scripts read this tick's.</summary>
        public NetworkButtons PreviousButtons { get; private set; }

        public override void Spawned()
        {
            if (HasInputAuthority) Runner.AddCallbacks(this);
        }

        public override void Despawned(NetworkRunner runner, bool hasState) => runner.RemoveCallbacks(this);

        void Update()
        {
            if (!HasInputAuthority) return;
            input.MoveDirection = new Vector2(Axis(KeyCode.D, KeyCode.A), Axis(KeyCode.W, KeyCode.S));
            input.LookRotation.x = Mathf.Clamp(input.LookRotation.x - Input.GetAxis("Mouse Y") * LookSensitivity, -89f, 89f);
            input.LookRotation.y += Input.GetAxis("Mouse X") * LookSensitivity;
            input.Buttons.Set(EInputButton.Jump, Input.GetKey(KeyCode.F));
            input.Buttons.Set(EInputButton.Fire, Input.GetMouseButton(0));
            input.Buttons.Set(EInputButton.Run, Input.GetKey(KeyCode.LeftShift));
            input.Buttons.Set(EInputButton.Interact, Input.GetKey(KeyCode.E));
        }

        static float Axis(KeyCode positive, KeyCode negative) => (Input.GetKey(positive) ? 1f : 0f) - (Input.GetKey(negative) ? 1f : 0f);

        public override void FixedUpdateNetwork() => PreviousButtons = GetInput<GameplayInput>().GetValueOrDefault().Buttons;

        public void OnInput(NetworkRunner runner, NetworkInput networkInput) => networkInput.Set(input);
        public void OnPlayerJoined(NetworkRunner runner, PlayerRef player) { }
        public void OnPlayerLeft(NetworkRunner runner, PlayerRef player) { }
        public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) { }
    }
}
