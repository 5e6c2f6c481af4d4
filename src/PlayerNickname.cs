/*
 * Shows a player's nickname: the owning client sends its local name by RPC to the state authority,
 * which stores it in a networked property that every client renders.
 */
using Fusion;
using TMPro;
using UnityEngine;

public class PlayerNickname : NetworkBehaviour
{
    [Networked] private string playerNickname { get; set; }


    [SerializeField]
    TextMeshPro nickNameRender;
    void Start()
    {

        if (HasInputAuthority)
        {
            RPC_SetName(LocalNickname.Instance.NickName); //get from global nickname
        }
        
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_SetName(string name)
    {
        playerNickname = name;
    }

    public string GetName()
    {
        return playerNickname;
    }


    public override void Render()
    {

        nickNameRender.text = this.playerNickname;

        if (HasInputAuthority)
            return;

        // Other players' names are blanked when the camera is more than 7 units away; the owner
        // returns earlier and always sees its own name.
        if ((Camera.main.transform.position - transform.position).magnitude > 7)
        {
            nickNameRender.text = "";
        }

    }

}
