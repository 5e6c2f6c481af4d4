/*
 * Grabs a player who enters this trigger unless the sucker is cooling down or already holding
 * someone. The player's NetworkObject is handed to the SuckerHandler and the player's mover is
 * told to follow suckToward. Cooldown then blocks new grabs for cooldownTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fusion;

public class OnPlayerEnterSucker : MonoBehaviour
{
    private float cooldownTime = 5;

    public void Cooldown()
    {
        StartCoroutine(CooldownSucker());
    }

    IEnumerator CooldownSucker()
    {
        float time = 0;
        isCooling = true;
        // The timer adds each frame's duration until it reaches cooldownTime, so with 5 seconds at
        // 60 fps the flag stays set for about 300 frames.
        while(time < cooldownTime)
        {
            time += Time.deltaTime;
            yield return null;
        }
        isCooling = false;
    }

    [SerializeField] NetworkObject suckToward;
    [SerializeField] SuckerHandler suckerHandler;
    private bool isCooling = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!isCooling && other.tag == "Player" && !suckerHandler.IsHoldingPlayer())
        {
            // The collider's parent must carry both NetworkObject and MoveTowardTransform, so the
            // player's trigger collider has to sit one level below that root.
            suckerHandler.SetHeldPlayer(other.transform.parent.GetComponent<NetworkObject>());
            other.transform.parent.GetComponent<MoveTowardTransform>().FollowObject(suckToward, false);
            BasicSpawner.Instance.CheckIfAllPlayersAreDead();
        }
    }
}
