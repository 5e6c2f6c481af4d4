/*
 * Gives static access to the first-person equipment view. Awake stores the instance and maps the
 * bio-vac and proximity sensor objects by type. The static methods then toggle those objects, the
 * torch, the rig weight, the battery display and the bio-vac particles. Every method goes through
 * the last instance whose Awake ran, so none of them may be called before then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class FirstPersonEquipment : MonoBehaviour
{
    private static FirstPersonEquipment current;
    private Dictionary<EquipmentType, GameObject> equipmentDict = new Dictionary<EquipmentType, GameObject>();

    [SerializeField] private Rig rig;
    [SerializeField] private GameObject proximitySensor;
    [SerializeField] private GameObject bioVac;
    [SerializeField] private GameObject torch;
    [SerializeField] private GameObject bioVacParticles;
    [SerializeField] private BatteryLevelRender batteryLevelRender;

    private void Awake()
    {
        current = this;

        // Only these two types are mapped, so Equip with any other type throws from the dictionary
        // indexer.
        equipmentDict[EquipmentType.BioVac] = bioVac;
        equipmentDict[EquipmentType.ProximitySensor] = proximitySensor;
    }

    public static void EquipTorch()
    {
        current.rig.weight = 1;
        current.torch.SetActive(true);
    }

    public static void UnequipAll()
    {
        current.rig.weight = 0;
        current.torch.SetActive(false);
        StopSucc();
        // Unequip deactivates only the mapped objects, which is why the torch is switched off
        // separately here.
        Unequip();
    }

    public static void Equip(EquipmentType equipmentType)
    {
        current.rig.weight = 1;
        current.equipmentDict[equipmentType].SetActive(true);
    }

    public static void Unequip()
    {
        foreach (EquipmentType type in current.equipmentDict.Keys)
        {
            current.equipmentDict[type].SetActive(false);
        }
    }

    public static void ToggleLed(bool state)
    {
        if (state) current.batteryLevelRender.TurnLedOn(); else current.batteryLevelRender.TurnLedOff();
    }

    public static void SetBatteryLevel(float level)
    {
        current.batteryLevelRender.SetBatteryLevel(level);
    }

    public static void Succ()
    {
        current.bioVacParticles.SetActive(true);
    }

    public static void StopSucc()
    {
        current.bioVacParticles.SetActive(false);
    }

    public static GameObject GetGameObject()
    {
        return current.gameObject;
    }
}
