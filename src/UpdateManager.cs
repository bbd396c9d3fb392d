/*
 * Drives bullets, object lifetimes, hit effects and shell lifetimes from one Update, calling
 * ManagedUpdate on every registered item each frame in that group order. Items join and leave
 * through the static Register and Unregister overloads, which keep a cached count beside each
 * list. The manager is found in the scene or created once from the UpdateManager resource and kept
 * across scene loads; Register creates it when needed, while Unregister never does.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpdateManager : MonoBehaviour
{
    private static UpdateManager _instance;

    public List<Bullet> bullets =  new List<Bullet>();
    public List<ObjectLifetime> objectLifetimes = new List<ObjectLifetime>();
    public List<HitEffect> hitEffects = new List<HitEffect>();
    public List<ShellLifetime> shellLifetimes = new List<ShellLifetime>();

    private int bulletsCount;
    private int objectLifetimesCount;
    private int hitEffectsCount;
    private int shellLifetimesCount;


    public static UpdateManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(UpdateManager)) as UpdateManager;

                if (_instance == null)
                {
                    var singleton = (GameObject)Instantiate(Resources.Load("UpdateManager"));
                    _instance = singleton.GetComponent<UpdateManager>();

                    singleton.name = "(singleton) " + typeof(UpdateManager);
                    DontDestroyOnLoad(singleton);
                }
            }

            return _instance;
        }
    }


    void Update()
    {
        // The count fields are read on every iteration, so an Unregister during ManagedUpdate
        // shortens the loop at once; the item that shifts into the freed slot is reached next
        // frame.
        for (int i = 0; i < bulletsCount; i++)
            {bullets[i].ManagedUpdate();}

        for (int i = 0; i < objectLifetimesCount; i++)
            {objectLifetimes[i].ManagedUpdate();}

        for (int i = 0; i < hitEffectsCount; i++)
            {hitEffects[i].ManagedUpdate();}

        for (int i = 0; i < shellLifetimesCount; i++)
            {shellLifetimes[i].ManagedUpdate();}
    }


    private void InstanceRegister(Bullet _bullet)
    {
        // List.Add accepts duplicates, so an item registered twice is updated twice per frame
        // until it is unregistered twice.
        bullets.Add(_bullet);
        bulletsCount = bullets.Count;
    }
    private void InstanceRegister(ObjectLifetime _objectLifetime)
    {
        objectLifetimes.Add(_objectLifetime);
        objectLifetimesCount = objectLifetimes.Count;
    }
    private void InstanceRegister(HitEffect _hitEffect)
    {
        hitEffects.Add(_hitEffect);
        hitEffectsCount = hitEffects.Count;
    }
    public void InstanceRegister(ShellLifetime _shellLifetime)
    {
        shellLifetimes.Add(_shellLifetime);
        shellLifetimesCount = shellLifetimes.Count;
    }

    public void InstanceUnregister(Bullet _bullet)
    {
        bullets.Remove(_bullet);
        bulletsCount = bullets.Count;
    }
    public void InstanceUnregister(ObjectLifetime _objectLifetime)
    {
        objectLifetimes.Remove(_objectLifetime);
        objectLifetimesCount = objectLifetimes.Count;
    }
    public void InstanceUnregister(HitEffect _hitEffect)
    {
        hitEffects.Remove(_hitEffect);
        hitEffectsCount = hitEffects.Count;
    }
    public void InstanceUnregister(ShellLifetime _shellLifetime)
    {
        shellLifetimes.Remove(_shellLifetime);
        shellLifetimesCount = shellLifetimes.Count;
    }


    //
    // public/static
    //
    public static void Register(Bullet _bullet)
    {
        // _instance is checked first to skip the property's lookup; when it is null the property
        // finds or creates the manager.
        if(_instance != null) 
        {_instance.InstanceRegister(_bullet);}
        else 
        {instance.InstanceRegister(_bullet);}
    }
    public static void Unregister(Bullet _bullet)
    {
        // With no manager present the call does nothing, so unregistering never creates a new
        // manager.
        if(_instance != null) 
        {_instance.InstanceUnregister(_bullet);}
    }

    public static void Register(ObjectLifetime _objectLifetime)
    {
        if(_instance != null) 
        {_instance.InstanceRegister(_objectLifetime);}
        else 
        {instance.InstanceRegister(_objectLifetime);}
    }
    public static void Unregister(ObjectLifetime _objectLifetime)
    {
        if(_instance != null) 
        {_instance.InstanceUnregister(_objectLifetime);}
    }

    public static void Register(HitEffect _hitEffect)
    {
        if(_instance != null) 
        {_instance.InstanceRegister(_hitEffect);}
        else 
        {instance.InstanceRegister(_hitEffect);}
    }
    public static void Unregister(HitEffect _hitEffect)
    {
        if(_instance != null) 
        {_instance.InstanceUnregister(_hitEffect);}
    }

    public static void Register(ShellLifetime _shellLifetime)
    {
        if(_instance != null) 
        {_instance.InstanceRegister(_shellLifetime);}
        else 
        {instance.InstanceRegister(_shellLifetime);}
    }
    public static void Unregister(ShellLifetime _shellLifetime)
    {
        if(_instance != null) 
        {_instance.InstanceUnregister(_shellLifetime);}
    }
}
