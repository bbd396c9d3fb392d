/*
 * Chooses and applies an actor's appearance: a body material on the listed renderers and one
 * visible head from customHeads. The material-setting methods first run FindComponents once, which
 * caches the sibling NetworkAgent and CharacterStats, wraps each listed renderer in a
 * RenderingObject and maps the actor type to an item type and material mod type. SetCharacterMods
 * and SetCharacterMaterial apply the choice locally and then broadcast it through the
 * NetworkAgent, while SetCharacterModsRemote only applies it. RenderingObject keeps each
 * renderer's default material and shadow mode so overrides from ChangeMaterials can be undone by
 * ResetMaterials.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterCustomizer : MonoBehaviour 
{
    /// <summary>
    /// Body renderers; each entry must carry a Renderer component, and the first one is the
    /// fallback source for DefaultMaterialMesh.
    /// </summary>
    public List<Transform> renderers;
    [Space(10)]
    public GameObject[] customHeads;
    private ModStatsModel materialTypeModel;

    private RenderingObject ro;
    private CharacterStats characterStats;
    private NetworkAgent networkAgent;
    private GameObject activeHead;

    [Space(10)][SerializeField]
    private Material defaultMaterialMesh;
    /// <summary>
    /// Body materials indexed by material id, used only when the actor type is Character; other
    /// actor types look their material up through ItemsStatsContainer.
    /// </summary>
    public List<Material> customMaterials = new List<Material>();
    
    [Space(10)]
    private List<RenderingObject> renderingObjects = new List<RenderingObject>();

    [SerializeField]
    private int matcount;

    private ItemUnlocksData.ModType materialType;
    private ItemUnlocksData.ItemType itemType;

    private int actorId;
    private int materialId;
    private int headId;
    private int colorId;

    private bool componentsFound;
    /// <summary>
    /// Id of the material last applied by SetDefaultBodyMaterial; starting at -1 means the first
    /// call with any non-negative id always goes through.
    /// </summary>
    private int activeMaterialId = -1;
    private bool changeMatAfterInit;

    private bool isLineRend;


    public Material DefaultMaterialMesh
    {
        // renderers must hold at least one entry while defaultMaterialMesh is still unset, or this
        // getter throws.
        get
        {
            //if default mesh material was not assigned - use first renderer material as a default material
            if(defaultMaterialMesh != null)
                return defaultMaterialMesh;
            else
                return renderers[0].GetComponent<Renderer>().material;
        }
    }

    public int HeadId
    {
        get { return headId;}
    }

    



    /// <summary>
    /// Shows or hides the whole body: every listed renderer plus the head picked by the last
    /// in-range SetHead; heads SetHead hid stay hidden when enabling.
    /// </summary>
    public void EnableBodyRenderers(bool _enable)
    {
        for (int i = 0; i < renderers.Count; i++)
            renderers[i].GetComponent<Renderer>().enabled = _enable;
         
        if (activeHead != null)
            	activeHead.SetActive(_enable);
    }

    public void SetCharacterMods()
    {
        if (!componentsFound)
            FindComponents();

        // Only Character also reads a head id, so drones and vehicles keep whatever headId already
        // holds, 0 unless set earlier. ItemType.None, used for the Default actor type, matches no
        // case and keeps the previous materialId.
        switch (itemType)
        {
            case ItemUnlocksData.ItemType.Character:
                materialId = ItemUnlocksData.GetCharacterData(actorId).mt;
                headId = ItemUnlocksData.GetCharacterData(actorId).h;
                break;

            case ItemUnlocksData.ItemType.Drone:
                materialId = ItemUnlocksData.GetDroneData(actorId).mt;
                break;

            case ItemUnlocksData.ItemType.Vehicle:
                materialId = ItemUnlocksData.GetVehicleData(actorId).mt;
                break;
        }

        // Applying happens independently of the send, so the local look changes even when there is
        // no NetworkAgent.
        ApplyCharacterMods(materialId, headId);

        if (networkAgent != null)
        {
            networkAgent.SendSetCharacterDataRPC(materialId, headId);
        }
    }

    /// <summary>
    /// Uses a material id chosen by the caller instead of the unlocked one; the head id defaults to
    /// 0 and is not stored in headId, so HeadId keeps reporting the earlier value.
    /// </summary>
    public void SetCharacterMaterial(int _materialId, int _headId = 0)
    {
        if (!componentsFound)
            FindComponents();

        materialId = _materialId;

        ApplyCharacterMods(materialId, _headId);

        if (networkAgent != null)
        {
            networkAgent.SendSetCharacterDataRPC(materialId, _headId);
        }
    }

    /// <summary>
    /// Applies ids received from the network without sending anything and without storing them in
    /// materialId or headId.
    /// </summary>
    public void SetCharacterModsRemote(int _materialId, int _headId)
    {
        if (!componentsFound)
            FindComponents();

        ApplyCharacterMods(_materialId, _headId);
    }

    private void ApplyCharacterMods(int _materialId, int _headId)
    {
        // Material and head are applied independently: an out-of-range head id leaves the head as
        // it was while the material still changes.
        SetDefaultBodyMaterial(_materialId);
        SetHead(_headId);
    }

    public void SetDefaultBodyMaterial(int _modId)
    {
        if (!componentsFound)
            FindComponents();

        // Repeated requests for the current id return here, so the renderers are not reassigned.
        if (_modId == activeMaterialId)
            return;

        //material swap for enemy
        if (characterStats.actorType == CharacterStats.ActorType.Character)
        {
            // For characters the id indexes customMaterials; an id past the end or a null slot
            // keeps the previous defaultMaterialMesh. With three entries, id 3 fails the Count
            // check and nothing is swapped.
            if (customMaterials.Count > _modId && customMaterials[_modId] != null)
                defaultMaterialMesh = customMaterials[_modId];
        }
        //material swap for unit
        else
        {
            // Other actor types ask ItemsStatsContainer for the mod matching this item type, actor
            // and material type; a null result keeps the previous material.
            materialTypeModel = ItemsStatsContainer.GetModsStats(itemType, actorId, materialType, _modId);
            if (materialTypeModel != null)
                defaultMaterialMesh = materialTypeModel.material;
        }

        // The id is recorded even when no new material was found, so a repeat of the same id is
        // skipped next time.
        activeMaterialId = _modId;
        
        // Only renderers added as controllable take the new default; those added with
        // matManContollable false keep their own.
        for (int i = 0; i < renderingObjects.Count; i++)
        {
            if (renderingObjects[i].matManContollable)
                renderingObjects[i].SetDefaultMaterial(defaultMaterialMesh);
        }
    }

    /// <summary>
    /// Puts one material on every tracked renderer, optionally with shadows off; ResetMaterials
    /// reverts each to its stored default and shadow mode.
    /// </summary>
    public void ChangeMaterials(Material mat, bool forceDisableShadows)
    {
        for (int i = 0; i < renderingObjects.Count; i++)
            renderingObjects[i].ChangeMaterial(mat, forceDisableShadows);
    }

    /// <summary>
    /// Writes the material straight to the listed body renderers without going through their
    /// RenderingObject wrappers, so renderers added from elsewhere are left untouched.
    /// </summary>
    public void ChangeMaterialsSimple(Material _material)
    {
        for (int i = 0; i < renderers.Count; i++)  
            renderers[i].GetComponent<Renderer>().material = _material;
    }

    public void ResetMaterials()
    { 
        for (int i = 0; i < renderingObjects.Count; i++)
            renderingObjects[i].ResetMaterial();
    }

    /// <summary>
    /// Null renderers are ignored. Duplicates are rejected only for non-controllable renderers; a
    /// controllable renderer passed twice gets two wrappers.
    /// </summary>
    public void AddRenderersToCollection(bool matManContollable, Renderer renderer)
    {
        if (renderer == null)
            return;

        if (!matManContollable)
        {
            for (int i = 0; i < renderingObjects.Count; i++)
                if (renderingObjects[i].myRend == renderer)
                    return;
        }

        matcount++;
        RenderingObject ro = ScriptableObject.CreateInstance<RenderingObject>();

        // This flag decides whether the wrapper recolours a line gradient or swaps the renderer's
        // material.
        isLineRend = renderer.GetComponent<LineRenderer>() != null;

        // Passing null as the default makes the wrapper start from the renderer's own current
        // material.
        ro.Initialize(matManContollable, renderer, null, colorId, isLineRend);
        renderingObjects.Add(ro);
    }

    public void SetHead(int _headId)
    {
        // Ids at or past the end of customHeads are ignored and leave the current head showing;
        // with four heads, id 4 returns here.
        if (customHeads.Length <= _headId)
            return;

        for (int i = 0; i < customHeads.Length; i++)
        {
            //make head visible
            if (i == _headId)
            {
                activeHead = customHeads[i];
                customHeads[i].SetActive(true);
            }
            else
                customHeads[i].SetActive(false);
        }
    }


    #region Managing
    /// <summary>
    /// Fills the cached components, the colour property id, the actor id and the type mapping that
    /// the material code reads, and wraps the listed renderers as controllable; componentsFound
    /// keeps it to one run.
    /// </summary>
    private void FindComponents()
    {
        networkAgent = GetComponent<NetworkAgent>();
        characterStats = GetComponent<CharacterStats>();

        colorId = Shader.PropertyToID("_Color");

        actorId = characterStats.actorId;

        for (int i = 0; i < renderers.Count; i++)
            AddRenderersToCollection(true, renderers[i].GetComponent<Renderer>());

        switch (characterStats.actorType)
        {
            case CharacterStats.ActorType.Character:
                materialType = ItemUnlocksData.ModType.CharacterMaterial;
                itemType = ItemUnlocksData.ItemType.Character;
                break;


            case CharacterStats.ActorType.Drone:
                materialType = ItemUnlocksData.ModType.DroneMaterial;
                itemType = ItemUnlocksData.ItemType.Drone;
                break;


            case CharacterStats.ActorType.Vehicle:
                materialType = ItemUnlocksData.ModType.VehicleMaterial;
                itemType = ItemUnlocksData.ItemType.Vehicle;
                break;


            case CharacterStats.ActorType.Default:
                materialType = ItemUnlocksData.ModType.WeaponMaterial;
                itemType = ItemUnlocksData.ItemType.None;
                break;
        }

        componentsFound = true;
    }

    /// <summary>
    /// The wrappers are made with ScriptableObject.CreateInstance and are not components of this
    /// GameObject, so they are destroyed here explicitly.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < renderingObjects.Count; i++)
            Destroy(renderingObjects[i]);
        renderingObjects.Clear();
    }
    #endregion
}

/// <summary>
/// Per-renderer state: the starting material, the current default and the original shadow casting
/// mode, so temporary overrides can be reverted.
/// </summary>
public class RenderingObject : ScriptableObject
{
    private Material initialMaterial;
    private Material myMataterial;

    public Renderer myRend;
    private UnityEngine.Rendering.ShadowCastingMode scm;
    public bool isLineRend;
    public bool matManContollable;
    

    private LineRenderer lineRenderer;
    private int colorId;
    private Color laserSightColor;
    private Gradient gradient;
    
    public void Initialize(bool _matManContollable, Renderer rend, Material defaultMaterial, int _colorId, bool _isLineRend = false)
    {
        myRend = rend;

        // The starting material is kept as the fallback SetDefaultMaterial uses when given null.
        myMataterial = myRend.material;
        initialMaterial = myMataterial;
        colorId = _colorId;

        isLineRend = _isLineRend;
        
        // Captured once so ChangeMaterial can force shadows off and ResetMaterial can restore
        // them.
        scm = myRend.shadowCastingMode;

        matManContollable = _matManContollable;

        if (isLineRend)
            lineRenderer = rend.GetComponent<LineRenderer>();

        gradient = new Gradient();
        SetDefaultMaterial(initialMaterial);
    }
    
    public void ChangeMaterial(Material mat, bool forceDisableShadows)
    {
        myRend.material = mat;
        myRend.shadowCastingMode = forceDisableShadows ? UnityEngine.Rendering.ShadowCastingMode.Off : scm;
    }

    public void ResetMaterial()
    {
        // Restores the current default, which may differ from the starting material after
        // SetDefaultMaterial.
        myRend.material = myMataterial;
        myRend.shadowCastingMode = scm;
    }

    public void SetDefaultMaterial(Material _material)
    {
        if (_material == null)
            myMataterial = initialMaterial;
        else
            myMataterial = _material;

        // Line renderers keep their material; instead the colour property named by colorId, when
        // the material has it, becomes a gradient that stays opaque up to 95% of the line and
        // fades to transparent at its end. Without that property the line is left as it is.
        if (isLineRend)
        {
            if (myMataterial.HasProperty(colorId))
            {
                laserSightColor = myMataterial.GetColor(colorId);
                gradient.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(laserSightColor, 0.0f), new GradientColorKey(laserSightColor, 1.0f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(1f, 0.95f), new GradientAlphaKey(0f, 1.0f) }
                );
                lineRenderer.colorGradient = gradient;
            }
        }
        else
            myRend.material = myMataterial;
    }
}
