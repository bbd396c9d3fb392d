/*
 * Looks up a mod's stats in the scene's mod table by item type, item id, mod type and mod id.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's table of item mods.
/// </summary>
public class ItemsStatsContainer : MonoBehaviour
{
    public List<ModStatsModel> modsStats = new List<ModStatsModel>();

    public static ModStatsModel GetModsStats(ItemUnlocksData.ItemType itemType, int itemId, ItemUnlocksData.ModType modType, int modId)
    {
        // Searches the scene on every call and returns null when there is no container or no entry
        // matches all four keys.
        ItemsStatsContainer container = FindObjectOfType<ItemsStatsContainer>();
        if (container == null) return null;

        foreach (ModStatsModel mod in container.modsStats)
        {
            if (mod.itemType == itemType && mod.itemId == itemId && mod.modType == modType && mod.modId == modId) return mod;
        }
        return null;
    }
}
