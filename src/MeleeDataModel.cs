/*
 * Plain data: MeleeDataModel is a serializable struct of three ints and an int array, and
 * MeleeListContainer wraps a list of them.
 */
using System.Collections.Generic;
using UnityEngine;

public struct MeleeListContainer
{
    /// <summary>
    /// Copies of this struct share the same list.
    /// </summary>
    public List<MeleeDataModel> dataList;

    public MeleeListContainer(List<MeleeDataModel> _dataList)
    {
        dataList = _dataList;
    }
}

[System.Serializable]
public struct MeleeDataModel
{
    /// <summary>
    /// The constructor sets every field in order.
    /// </summary>
    public int id;
    public int unl;
    public int mt;
    public int[] mtd;

	public MeleeDataModel(int _id, int _unl, int _mt, int[] _mtd)
    {
        id = _id;
        unl = _unl;
        mt = _mt;
        mtd = _mtd;
    }
}
