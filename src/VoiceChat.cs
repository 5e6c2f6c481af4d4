using UnityEngine;
using Unity.Services.Vivox;
using UnityEngine.UIElements;
using Fusion;

/// <summary>
/// Joins the session's positional Vivox channel for the local player and keeps their 3D position
/// updated.
/// </summary>
public class VoiceChat : NetworkBehaviour
{
    [SerializeField] int audibleDistance;
    [SerializeField] int conversationalDistance;
    [SerializeField] float audioFadeIntensityByDistance;
    [SerializeField] AudioFadeModel audioFadeModel;
    bool IsDead;
    float time;
    float nextUpdateTime;
    float updatePeriod = 0.5f;

    /// <summary>
    /// async void: exceptions escape unless caught, so the join is wrapped in try/catch.
    /// </summary>
    public override async void Spawned()
    {
        //Spawn voice chat on input authority owner only (client owns)
        if (HasInputAuthority) 
        {
            if (Runner.SessionInfo.Name == null)
            {
                Debug.LogError("Not in room, no voice chat available.");
                return; //Not in room, not sure how else this can come up
            }

            if (VivoxService.Instance.ActiveChannels.Count > 0) //Already in a channel, happens at the start but not sure why
                return;

            // Fade settings come from the inspector and bound how far players can hear each other.
            Channel3DProperties channel3DProperties = new(
            audibleDistance,
            conversationalDistance,
            audioFadeIntensityByDistance, // https://docs.unity.com/ugs/manual/vivox-unity/manual/positional-audio#the-default-audio-fade-function
            audioFadeModel);

            try
            {
                await VivoxService.Instance.JoinPositionalChannelAsync(Runner.SessionInfo.Name, ChatCapability.AudioOnly, channel3DProperties);
                MessageHandler.EnqueueMessage("Proximity voice chat connected", 2, Color.green, false);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                MessageHandler.EnqueueMessage("Proximity Voice Failed: try restarting, or try later..", 4, Color.red, false);
            }
        }
    }
    /// <summary>
    /// Dead players join a separate group channel named after the session, and transmit only to
    /// that one channel.
    /// </summary>
    public async void JoinDeathChat()
    {
        if (HasInputAuthority)
        {
            IsDead = true;
            //Network runners can be given the same session name simultaneously so keep that in mind for proximity voice implementation
            await VivoxService.Instance.JoinGroupChannelAsync(Runner.SessionInfo.Name + "DEATH", ChatCapability.AudioOnly);
            await VivoxService.Instance.SetChannelTransmissionModeAsync(TransmissionMode.Single, Runner.SessionInfo.Name + "DEATH");
            Debug.Log("Joined death chat successfully");
        }
    }

    public override void Render()
    {
        if (HasInputAuthority && Runner.SessionInfo.Name != null && VivoxService.Instance.IsLoggedIn && VivoxService.Instance.ActiveChannels.Count > 0)
        {
            
            // Render runs once a frame, so the timer advances by the frame time and updates come
            // every updatePeriod seconds.
            time += Time.deltaTime;
            if (time >= nextUpdateTime)
            {
                //Updating proximity voice every so often, bad to be doing each frame
                VivoxService.Instance.Set3DPosition(
                    Camera.main.gameObject,
                    Runner.SessionInfo.Name,
                    true);

                // Adding the period instead of resetting keeps a steady schedule, catching up if
                // frames were skipped.
                nextUpdateTime += updatePeriod;

            }
        }
    }
}
