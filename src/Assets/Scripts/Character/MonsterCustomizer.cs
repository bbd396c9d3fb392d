/*
 * Recolours a monster's renderers. SetMonsterType picks the material for a damage type and keeps
 * it as deadBodyMaterial; SetDeadBody applies a given material and a uniform scale to a body.
 */
using UnityEngine;

namespace Assets.Scripts.Character
{
    /// <summary>
    /// Gives a monster the look of its damage type, and a dead body the look of its monster.
    /// </summary>
    public class MonsterCustomizer : MonoBehaviour
    {
        public Renderer[] renderers;
        [Tooltip("Material per damage type id")]
        public Material[] typeMaterials;
        public Material deadBodyMaterial;
        public float deadBodySize = 1f;

        public void SetMonsterType(int damageType)
        {
            // An id outside the table or an empty slot leaves both the look and deadBodyMaterial
            // unchanged; with three materials, damageType 3 returns here.
            if (damageType < 0 || damageType >= typeMaterials.Length || typeMaterials[damageType] == null) return;

            deadBodyMaterial = typeMaterials[damageType];
            SetMaterial(deadBodyMaterial);
        }

        public void SetDeadBody(Material material, float size)
        {
            if (material != null) SetMaterial(material);
            // The scale is absolute, not multiplied: a size of 1 restores unit scale even on a
            // body that was scaled before.
            transform.localScale = Vector3.one * size;
        }

        void SetMaterial(Material material)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material = material;
            }
        }
    }
}
