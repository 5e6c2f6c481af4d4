using UnityEngine;

/// <summary>
/// Battery display on a tool: an LED switched on and off, and a row of bars of which the level's
/// share shows.
/// </summary>
public class BatteryLevelRender : MonoBehaviour
{
    [SerializeField] private GameObject led;
    [SerializeField] private GameObject[] bars;

    public void TurnLedOn()
    {
        led.SetActive(true);
    }

    public void TurnLedOff()
    {
        led.SetActive(false);
    }

    public void SetBatteryLevel(float level)
    {
        int shown = Mathf.CeilToInt(bars.Length * level);
        for (int i = 0; i < bars.Length; i++)
        {
            bars[i].SetActive(i < shown);
        }
    }
}
