using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the player's abilities. Fire is refused while the ability recharges or has nothing to
/// do; a subclass that fires starts RegenCor, which keeps it cooling down for cooldownTime.
/// </summary>
public class AbilityActivator : MonoBehaviour
{
    public float cooldownTime = 10f;

    protected ActionsController.ActionType actionType;
    protected bool demoMode;
    protected bool cooldown;
    protected PlayerController playerController;
    protected Coroutine regenCor;

    private bool regenRunning;

    public virtual void Initialize(ActionsController.ActionType _actionType, bool _demoMode)
    {
        actionType = _actionType;
        demoMode = _demoMode;
        playerController = GetComponentInParent<PlayerController>();
    }

    public virtual bool CheckReadyToFire()
    {
        return true;
    }

    public virtual void Fire()
    {
        cooldown = regenRunning || !CheckReadyToFire();
    }

    public virtual void ShootRemote(int _weaponIndex, Quaternion _rot, Vector3 _pos)
    {
    }

    protected IEnumerator RegenCor(float startValue)
    {
        regenRunning = true;
        cooldown = true;

        float regenTime = startValue;
        while (regenTime < cooldownTime)
        {
            regenTime += Time.deltaTime;
            yield return null;
        }

        regenRunning = false;
        cooldown = false;
    }
}
