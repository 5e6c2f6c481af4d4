// Stand-in for Unity Gaming Services (Unity.Services.Core, Unity.Services.Authentication,
// Unity.Services.Vivox): initialization, anonymous sign-in, login and channels as state only; no
// audio. Each call completes in a later frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static async Task InitializeAsync()
        {
            await EngineHost.NextFrame();
            Authentication.AuthenticationService.Instance ??= new Authentication.AuthenticationService();
            Vivox.VivoxService.Instance ??= new Vivox.VivoxService();
        }

        internal static void Clear()
        {
            Authentication.AuthenticationService.Instance = null;
            Vivox.VivoxService.Instance = null;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; internal set; }
        public bool IsSignedIn { get; private set; }

        public async Task SignInAnonymouslyAsync()
        {
            await EngineHost.NextFrame();
            IsSignedIn = true;
        }
    }
}

namespace Unity.Services.Vivox
{
    public enum AudioFadeModel { None, InverseByDistance, LinearByDistance, ExponentialByDistance }
    public enum ChatCapability { TextOnly, AudioOnly, TextAndAudio }
    public enum TransmissionMode { None, Single, All }

    public class LoginOptions
    {
        public string DisplayName;
        public bool EnableTTS;
    }

    public class Channel3DProperties
    {
        /// <summary>
        /// All four arguments are dropped in this stub, so distance and fade settings have no
        /// effect; in Vivox they shape how voices fade with distance.
        /// </summary>
        public Channel3DProperties(int audibleDistance, int conversationalDistance, float audioFadeIntensityByDistance, AudioFadeModel audioFadeModel)
        {
        }
    }

    public class VivoxService
    {
        public static VivoxService Instance { get; internal set; }
        readonly Dictionary<string, Vector3?> channels = new Dictionary<string, Vector3?>();
        bool initialized;

        public bool IsLoggedIn { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>Each joined channel with the last position sent for it (positional channels only).</summary>
        public IReadOnlyDictionary<string, Vector3?> ActiveChannels => channels;
        internal TransmissionMode TransmissionMode { get; private set; } = TransmissionMode.All;

        public async Task InitializeAsync()
        {
            await EngineHost.NextFrame();
            initialized = true;
        }

        public async Task LoginAsync(LoginOptions options)
        {
            await EngineHost.NextFrame();
            if (!initialized || !Authentication.AuthenticationService.Instance.IsSignedIn)
                throw new InvalidOperationException("Vivox is not initialized or not signed in.");
            IsLoggedIn = true;
            DisplayName = options.DisplayName;
        }

        /// <summary>
        /// The chat capability and 3D properties are ignored here; the channel is only recorded
        /// with a starting position of zero.
        /// </summary>
        public Task JoinPositionalChannelAsync(string channelName, ChatCapability chatCapability, Channel3DProperties positionalChannelProperties) =>
            Join(channelName, Vector3.zero);

        public Task JoinGroupChannelAsync(string channelName, ChatCapability chatCapability) => Join(channelName, null);

        async Task Join(string channelName, Vector3? position)
        {
            await EngineHost.NextFrame();
            if (!IsLoggedIn) throw new InvalidOperationException("Not logged in.");
            channels[channelName] = position;
        }

        /// <summary>
        /// The channel name is ignored in this stub, and one mode is kept for the whole service; in
        /// Vivox the Single mode transmits only into the named channel.
        /// </summary>
        public async Task SetChannelTransmissionModeAsync(TransmissionMode transmissionMode, string channelName)
        {
            await EngineHost.NextFrame();
            TransmissionMode = transmissionMode;
        }

        public void Set3DPosition(GameObject participantObject, string channelName, bool allowPanning)
        {
            if (channels.TryGetValue(channelName, out Vector3? position) && position.HasValue)
                channels[channelName] = participantObject.transform.position;
        }
    }
}
