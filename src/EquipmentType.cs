/// <summary>
/// Tools a player can hold; None when empty-handed.
/// </summary>
public enum EquipmentType
{
    None,
    BioVac,
    ProximitySensor
}
