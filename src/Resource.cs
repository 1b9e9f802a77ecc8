using System.Collections.Generic;

public class Resource
{
    public ResourceId Id;
    public ResourceData ResourceData;

    private int resourceCount;

    public Resource(ResourceId id, ResourceData data)
    {
        Id = id;
        ResourceData = data;
    }

    public int ResourceCount
    {
        get { return resourceCount; }
    }

    public void SetCount(int count)
    {
        resourceCount = count;
    }

    public string SpriteNameText
    {
        get { return "resource_" + (int)Id; }
    }

    public string NameText
    {
        get { return LocalizationTool.GetText("resource_name_" + (int)Id); }
    }
}

/// <summary>
/// A resource's table row: its recipe (d1 = resource id, d2 = amount for one), the city level
/// that unlocks it and its weight in the random events.
/// </summary>
public class ResourceData
{
    public List<ConsumeItem> ConsumeResourceList = new List<ConsumeItem>();
    public int CityLevel;
    public int PickupWeight;
}

public class ConsumeItem
{
    public int d1;
    public int d2;
}
