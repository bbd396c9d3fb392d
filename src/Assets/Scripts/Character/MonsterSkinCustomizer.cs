/*
 * Shows a single mesh and gives it a material. Start applies the inspector's meshId and
 * materialId, and ApplySkin can switch them later.
 */
using UnityEngine;

namespace Assets.Scripts.Character
{
    /// <summary>
    /// Shows one of a monster's meshes with one of its materials.
    /// </summary>
    public class MonsterSkinCustomizer : MonoBehaviour
    {
        public Renderer[] meshes;
        public Material[] materials;
        public int meshId;
        public int materialId;

        private void Start()
        {
            ApplySkin(meshId, materialId);
        }

        public void ApplySkin(int _meshId, int _materialId)
        {
            meshId = _meshId;
            materialId = _materialId;
            for (int i = 0; i < meshes.Length; i++)
            {
                meshes[i].gameObject.SetActive(i == meshId);
            }
            // A meshId past the end hides every mesh and skips the material; e.g. with 2 meshes,
            // meshId 2 activates none.
            if (meshId < meshes.Length && materialId < materials.Length)
            {
                meshes[meshId].material = materials[materialId];
            }
        }
    }
}
