using UnityEngine;

public class ArmoryManager : MonoBehaviour
{
    public enum ItemType { Primary, Secondary, Special, PlayerModel, SuppotDrone, Material }
}
