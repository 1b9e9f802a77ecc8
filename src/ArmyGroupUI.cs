using System;
using UnityEngine;

/// <summary>
/// Army group page; its sort orders army group items by soldier id, highest first. The items are
/// named "{soldierId}_...".
/// </summary>
public class ArmyGroupUI : BaseUI
{
    public static int SortBySoldierId_DESC(Transform a, Transform b)
    {
        return Convert.ToInt32(b.name.Split('_')[0]).CompareTo(Convert.ToInt32(a.name.Split('_')[0]));
    }
}
