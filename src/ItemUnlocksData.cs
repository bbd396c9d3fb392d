using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's unlocked items and their chosen mods, stored in PlayerPrefs as a JSON list per
/// item type.
/// </summary>
public class ItemUnlocksData
{
    public enum ModType
    {
        CharacterMaterial,
        DroneMaterial,
        VehicleMaterial,
        WeaponMaterial
    }

    public enum ItemType
    {
        None,
        Character,
        Drone,
        Vehicle
    }

    public static string charactersKey = "CharactersData";
    public static string dronesKey = "DronesData";
    public static string vehiclesKey = "VehiclesData";

    public static ItemDataModel GetCharacterData(int id)
    {
        return GetData(charactersKey, id);
    }

    public static ItemDataModel GetDroneData(int id)
    {
        return GetData(dronesKey, id);
    }

    public static ItemDataModel GetVehicleData(int id)
    {
        return GetData(vehiclesKey, id);
    }

    /// <summary>
    /// An item with nothing stored has the default material and head.
    /// </summary>
    static ItemDataModel GetData(string key, int id)
    {
        if (PlayerPrefs.HasKey(key))
        {
            ItemListContainer container = JsonUtility.FromJson<ItemListContainer>(PlayerPrefs.GetString(key));
            foreach (ItemDataModel model in container.dataList)
            {
                if (model.id == id) return model;
            }
        }
        return new ItemDataModel { id = id };
    }
}

[Serializable]
public struct ItemListContainer
{
    public List<ItemDataModel> dataList;
}

/// <summary>
/// id, unlocked, material, materials unlocked, head.
/// </summary>
[Serializable]
public struct ItemDataModel
{
    public int id;
    public int unl;
    public int mt;
    public int[] mtd;
    public int h;
}
