/*
 * At startup, matches the frame rate to the display refresh rate, then initializes Unity Services,
 * signs in anonymously and initializes Vivox, skipping these steps if a Vivox instance exists.
 */
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Vivox;

using UnityEngine;
using UnityEngine.Serialization;

public class InitializeVivox : MonoBehaviour
{
    async void Awake()
    {
        // The int cast truncates, so a 59.94 Hz display gives 59.
        Application.targetFrameRate = (int)Screen.currentResolution.refreshRateRatio.value;
        Application.runInBackground = true;

        if (VivoxService.Instance != null)
            return;


        await UnityServices.InitializeAsync();
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        await VivoxService.Instance.InitializeAsync();
    }
}
