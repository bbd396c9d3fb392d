/*
 * Checks how characters are dressed and shown. Customized builds a spawned character with two body
 * renderers, three heads and three materials. The tests then apply stored mods, swap materials,
 * hide the body or park the gun socket, and read the results back from renderers, head activity
 * and the socket's parent. Stored mods arrive as JSON under the ItemUnlocksData keys, while drone
 * and vehicle materials come from an ItemsStatsContainer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using static ItemUnlocksData;

public class LookTests : SceneTest
{
    /// <summary>
    /// Every body renderer starts with its own material and TwoSided shadows, so later asserts can
    /// tell a swap from a restore.
    /// </summary>
    static CharacterCustomizer Customized(string name, CharacterStats.ActorType type, int actorId)
    {
        var go = Actors.Character(name, Vector3.zero);
        go.GetComponent<CharacterStats>().actorType = type;
        go.GetComponent<CharacterStats>().actorId = actorId;
        var look = go.AddComponent<CharacterCustomizer>();
        look.renderers = new List<Transform>();
        for (int i = 0; i < 2; i++)
        {
            var rend = Actors.Child<MeshRenderer>(go, "Body" + i, Vector3.zero);
            rend.material = new Material();
            rend.shadowCastingMode = ShadowCastingMode.TwoSided;
            look.renderers.Add(rend.transform);
        }
        look.customHeads = Enumerable.Range(0, 3).Select(i => Actors.Child<BoxCollider>(go, "Head" + i, Vector3.up).gameObject).ToArray();
        look.customMaterials = Enumerable.Range(0, 3).Select(i => new Material()).ToList();
        Actors.Spawn(go, 1);
        return look;
    }

    static Renderer[] Renderers(CharacterCustomizer look)
    {
        return look.renderers.Select(r => r.GetComponent<Renderer>()).ToArray();
    }

    static int ShownHead(CharacterCustomizer look)
    {
        // Returns the index of the first active head, or -1 when none is active.
        return System.Array.FindIndex(look.customHeads, h => h.activeSelf);
    }

    [Fact]
    public void StoredModsDressCharactersDronesVehiclesElseDefaults()
    {
        // Character 2 has material 2 and head 1 stored; character 7 has no entry, so the Stranger
        // should fall back to material 0 and head 0.
        PlayerPrefs.SetString(charactersKey, "{\"dataList\":[{\"id\":1,\"mt\":0,\"h\":0},{\"id\":2,\"mt\":2,\"h\":1}]}");
        PlayerPrefs.SetString(dronesKey, "{\"dataList\":[{\"id\":1,\"mt\":1,\"h\":0}]}");
        var stats = Make("Items", typeof(ItemsStatsContainer)).GetComponent<ItemsStatsContainer>();
        // Mods are added as drone material 0, drone material 1, vehicle material 1 and vehicle
        // material 0. So modsStats[1] is the stored drone mod (mt 1), and modsStats[3] is vehicle
        // material 0, expected because no vehicle data is stored.
        foreach (var (item, type, id) in new[] { (ItemType.Drone, ModType.DroneMaterial, 0), (ItemType.Drone, ModType.DroneMaterial, 1), (ItemType.Vehicle, ModType.VehicleMaterial, 1), (ItemType.Vehicle, ModType.VehicleMaterial, 0) })
            stats.modsStats.Add(new ModStatsModel { itemType = item, itemId = 1, modType = type, modId = id, material = new Material() });
        var looks = new[]
        {
            Customized("Hero", CharacterStats.ActorType.Character, 2),
            Customized("Stranger", CharacterStats.ActorType.Character, 7),
            Customized("Drone", CharacterStats.ActorType.Drone, 1),
            Customized("Tank", CharacterStats.ActorType.Vehicle, 1),
        };

        foreach (var look in looks) look.SetCharacterMods();

        var shown = new[] { looks[0].customMaterials[2], looks[1].customMaterials[0], stats.modsStats[1].material, stats.modsStats[3].material };
        for (int i = 0; i < 4; i++) Assert.All(Renderers(looks[i]), r => Assert.Same(shown[i], r.material));
        Assert.Equal(1, ShownHead(looks[0]));
        Assert.Equal(0, ShownHead(looks[1]));
    }

    [Fact]
    public void MaterialsSwapAndRestoreBodyHidesWithHead()
    {
        var look = Customized("Hero", CharacterStats.ActorType.Character, 1);
        look.SetCharacterMaterial(1);
        look.SetHead(2);
        // Head 5 is past the three heads, and the later assert expects head 2 to remain chosen.
        look.SetHead(5);
        var ghost = new Material();

        // Passing true also turns shadow casting off, and ResetMaterials brings back both the
        // chosen material and TwoSided shadows.
        look.ChangeMaterials(ghost, true);
        Assert.All(Renderers(look), r => Assert.True(r.material == ghost && r.shadowCastingMode == ShadowCastingMode.Off));
        look.ResetMaterials();
        Assert.All(Renderers(look), r => Assert.True(r.material == look.customMaterials[1] && r.shadowCastingMode == ShadowCastingMode.TwoSided));

        // Hiding the body also hides every head; showing it again brings back the chosen head.
        look.EnableBodyRenderers(false);
        Assert.All(Renderers(look), r => Assert.False(r.enabled));
        Assert.Equal(-1, ShownHead(look));
        look.EnableBodyRenderers(true);
        Assert.All(Renderers(look), r => Assert.True(r.enabled));
        Assert.Equal(2, ShownHead(look));
    }

    static PlayerAnimationControl Animated(string name)
    {
        var go = Actors.Character(name, Vector3.zero);
        var hand = Actors.Child<BoxCollider>(go, "Hand", Vector3.one).gameObject;
        go.GetComponent<ComponentFinder>().gunSocket = Actors.Child<BoxCollider>(hand, "Socket", Vector3.forward).transform;
        var aim = Actors.Child<BoxCollider>(go, "Aim", Vector3.up).gameObject;
        var control = Actors.Child<Animator>(go, "Model", Vector3.zero).gameObject.AddComponent<PlayerAnimationControl>();
        control.lookAtObj = Actors.Child<BoxCollider>(aim, "LookAt", Vector3.forward).transform;
        Actors.Spawn(go, 1);
        return control;
    }

    static string SocketParent(PlayerAnimationControl control)
    {
        // The socket counts as under a parent only when it sits at that parent's origin, so each
        // check covers both the re-parenting and the zeroed position.
        var socket = control.transform.parent.GetComponent<ComponentFinder>().gunSocket;
        return socket.localPosition == Vector3.zero ? socket.parent.name : null;
    }

    [Fact]
    public void HiddenOrZoomedParksGunSocketDemoOrUnculledStaysVisible()
    {
        // The Demo character is spawned before any GameManager exists, and hiding it leaves the
        // socket in the hand; the Player is spawned after.
        var demo = Animated("Demo");
        Make("GameManager", typeof(GameManager));
        var control = Animated("Player");
        var animator = control.GetComponent<Animator>();

        demo.SetVisible(false);
        Assert.Equal("Hand", SocketParent(demo));
        // Hiding the player moves the gun socket to the aim object and switches the animator off;
        // showing it undoes both.
        control.SetVisible(false);
        Assert.Equal("Aim", SocketParent(control));
        Assert.False(animator.enabled);
        control.SetVisible(true);
        Assert.Equal("Hand", SocketParent(control));
        Assert.True(animator.enabled);

        // In zoom mode the socket stays at the aim object even while visible.
        control.SetZoomMode(true);
        control.SetVisible(true);
        Assert.Equal("Aim", SocketParent(control));
        control.SetZoomMode(false);
        Assert.Equal("Hand", SocketParent(control));

        // With culling turned off the animator is AlwaysAnimate and hiding changes nothing;
        // turning it back on restores CullCompletely and the parking on hide.
        control.SetCollMode(false);
        Assert.Equal(AnimatorCullingMode.AlwaysAnimate, animator.cullingMode);
        control.SetVisible(false);
        Assert.Equal("Hand", SocketParent(control));
        Assert.True(animator.enabled);
        control.SetCollMode(true);
        Assert.Equal(AnimatorCullingMode.CullCompletely, animator.cullingMode);
        control.SetVisible(false);
        Assert.Equal("Aim", SocketParent(control));
    }
}
