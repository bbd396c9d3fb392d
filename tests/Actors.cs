using UnityEngine;

/// <summary>Builds the actors and prefabs the combat tests need, as a scene or prefab would hold them.</summary>
public static class Actors
{
    public const int ActorLayer = 11;

    /// <summary>An inactive character: fill it in, then call Spawn.</summary>
    public static GameObject Character(string name, Vector3 position, float maxHealth = 100f)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = ActorLayer;
        go.transform.position = position;
        go.AddComponent<PhotonView>();
        go.AddComponent<NetworkAgent>();
        go.AddComponent<ComponentFinder>();
        go.AddComponent<CharacterStats>().maxHealth = maxHealth;
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<DamageReciever>();
        return go;
    }

    public static CharacterStats Spawn(GameObject character, int team)
    {
        character.SetActive(true);
        character.GetComponent<NetworkAgent>().SetCharacter(team, team, 0);
        return character.GetComponent<CharacterStats>();
    }

    public static T Child<T>(GameObject parent, string name, Vector3 localPosition) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go.AddComponent<T>();
    }

    public static void UpdateManager()
    {
        Engine.Prefab("UpdateManager").AddComponent<global::UpdateManager>();
    }

    public static GameObject Effect(string name, float lifeTime)
    {
        var effect = Engine.Prefab(name);
        effect.AddComponent<HitEffect>().maxLifeTime = lifeTime;
        return effect;
    }

    /// <summary>A hitscan round with its fake bullet and trail.</summary>
    public static GameObject FastBullet(string name, GameObject hitEffect)
    {
        var prefab = Engine.Prefab(name);
        var bullet = prefab.AddComponent<BulletFast>();
        bullet.fakeBullet = Child<TrailRenderer>(prefab, "Fake", Vector3.zero).transform;
        bullet.fakeBullet.GetComponent<TrailRenderer>().time = 0.1f;
        bullet.layerMask = 1 << ActorLayer;
        bullet.hitEffectPrefab = hitEffect;
        return prefab;
    }

    /// <summary>A weapon manager with one gun on the character.</summary>
    public static T Gun<T>(GameObject character, GameObject bulletPrefab) where T : ShooterBullet
    {
        character.AddComponent<WeaponManager>();
        var gun = Child<T>(character, "Gun", new Vector3(0, 0, 1f));
        gun.bulletPrefab = bulletPrefab;
        gun.bulletsAtOnce = 1;
        gun.spreadX = gun.spreadY = 0f;
        return gun;
    }

    /// <summary>An inactive character steered by the local controls.</summary>
    public static GameObject Player(string name, Vector3 position)
    {
        var go = Character(name, position);
        go.AddComponent<PlayerController>();
        return go;
    }

    /// <summary>An empty part, such as a socket, a turret or a hit point.</summary>
    public static Transform Part(Transform parent, string name, Vector3 localPosition)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        return t;
    }
}

public static class LocalPlayer
{
    /// <summary>Spawns the character as this client's active player.</summary>
    public static CharacterStats Spawn(GameObject character)
    {
        PlayerSpawner.myActivePlayer = character;
        return Actors.Spawn(character, 1);
    }
}

/// <summary>AI units and the actors they fight, on a layer that AI sight sees.</summary>
public static class Units
{
    public const int SeenLayer = 8;

    public static GameObject Seen(string name, Vector3 position, float maxHealth = 1000f)
    {
        var go = Actors.Character(name, position, maxHealth);
        go.layer = SeenLayer;
        return go;
    }

    public static CharacterStats Spawn(string name, Vector3 position, int team, float priority = 1f, float maxHealth = 1000f)
    {
        var go = Seen(name, position, maxHealth);
        go.GetComponent<CharacterStats>().targetPriority = priority;
        return Actors.Spawn(go, team);
    }

    /// <summary>An inactive AI unit: its nav agent on the root, or on a child that a flyer hovers above; hitscan
    /// guns on a turret that is one part, or a yaw part carrying a pitch part.</summary>
    public static Ai AiUnit(string name, Vector3 position, int guns = 1, bool split = false, bool flyer = false, float bulletSpeed = 0f)
    {
        if (Resources.Load("UpdateManager") == null) Actors.UpdateManager();
        var bullet = Actors.FastBullet(name + "Bullet", null).GetComponent<Bullet>();
        bullet.layerMask = 1 << SeenLayer;
        bullet.bulletSpeed = bulletSpeed;
        var go = Seen(name, position);
        if (flyer) Actors.Child<UnityEngine.AI.NavMeshAgent>(go, "Agent", Vector3.zero);
        else go.AddComponent<UnityEngine.AI.NavMeshAgent>();
        var cf = go.GetComponent<ComponentFinder>();
        var barrel = cf.weaponPlatformHorizontal = Actors.Part(go.transform, "Turret", new Vector3(0, 0.5f, 0));
        if (split) barrel = cf.weaponPlatformVertical = Actors.Part(barrel, "Barrel", Vector3.zero);
        go.AddComponent<WeaponManager>();
        for (int i = 0; i < guns; i++)
        {
            var gun = Actors.Child<ShooterBullet>(barrel.gameObject, "Gun" + i, new Vector3(0, 0, 0.6f));
            gun.bulletPrefab = bullet.gameObject;
            gun.bulletsAtOnce = 1;
            gun.spreadX = gun.spreadY = 0f;
            gun.damage = 10f;
            gun.fireRate = 300f;
            gun.maxAmmo = 1000;
        }
        var ai = go.AddComponent<Ai>();
        ai.isFlyer = flyer;
        ai.scanRadius = 30f;
        ai.shootRadius = 20f;
        ai.rotationSpeed = 180f;
        ai.thinkCooldownTime = 0.1f;
        return ai;
    }
}
