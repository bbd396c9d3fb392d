using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the player: initializes each of its abilities with its action type when the player
/// starts, and fires the ability of a given action type.
/// </summary>
public class ActionsController : MonoBehaviour
{
    public enum ActionType
    {
        None,
        Injection,
        Melee
    }

    private Dictionary<ActionType, AbilityActivator> abilities = new Dictionary<ActionType, AbilityActivator>();

    private void Start()
    {
        bool demoMode = ObjectFinder.GetDemoMode();
        foreach (AbilityActivator ability in GetComponentsInChildren<AbilityActivator>(true))
        {
            ActionType actionType = ability is AbilityActivatorMelee ? ActionType.Melee : ActionType.Injection;
            ability.Initialize(actionType, demoMode);
            abilities[actionType] = ability;
        }
    }

    public void Fire(ActionType actionType)
    {
        AbilityActivator ability;
        if (abilities.TryGetValue(actionType, out ability))
        {
            ability.Fire();
        }
    }
}
