/*
 * Exposes a nickname through a static reference set on Awake.
 */
using UnityEngine;

public class LocalNickname : MonoBehaviour
{
    
    public static LocalNickname Instance;
    
    public string NickName;
    
    private void Awake()
    {
        Instance = this;
    }
}
