using UnityEngine;

public class WeaponMod : MonoBehaviour
{
    /// <summary>
    /// None comes first, so a field of this type defaults to no sight.
    /// </summary>
    public enum SightType
    {
        None,
        Holo,
        Acog,
        Sniper5x
    }
}
