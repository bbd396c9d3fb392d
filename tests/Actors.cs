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
}
