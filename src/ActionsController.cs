using UnityEngine;

public class ActionsController : MonoBehaviour
{
    public enum ActionType
    {
        None,
        Injection,
        Melee
    }
}
