/*
 * Ability that, off cooldown, calls TakeHealth on the player's CharacterStats and starts the base
 * regen coroutine, and reports ready only while health is below maximum.
 */
using UnityEngine;

public class AbilityActivatorInjection : AbilityActivator
{
    protected CharacterStats characterStats;

    public override void Fire()
    {
        base.Fire();

		if(this.cooldown)
			return;

        characterStats.TakeHealth();
        regenCor = StartCoroutine (RegenCor(0));
    }

    public override bool CheckReadyToFire()
    {
        if(characterStats.currentHealth / characterStats.maxHealth >= 1)
           return false;
        else
           return true;
    }

    public override void Initialize(ActionsController.ActionType _actionType, bool _demoMode)
    {
        base.Initialize(_actionType, _demoMode);

        // Initialize must run before Fire or CheckReadyToFire, because both read characterStats
        // fetched here.
        characterStats = playerController.GetComponent<CharacterStats>();
    }
}
