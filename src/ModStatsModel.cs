/*
 * A serializable record that pairs an item and a mod with a material.
 */
using System;
using UnityEngine;

[Serializable]
public class ModStatsModel
{
    public ItemUnlocksData.ItemType itemType;
    public int itemId;
    public ItemUnlocksData.ModType modType;
    public int modId;
    public Material material;
}
