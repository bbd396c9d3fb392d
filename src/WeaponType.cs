/// <summary>
/// Weapon kinds, not the Primary and Secondary slots of WeaponManager.WeaponType.
/// </summary>
public enum WeaponType
{
    Rifle,
    Pistol,
    Melee
}
