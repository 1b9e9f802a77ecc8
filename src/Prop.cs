public class Prop
{
    public PropId Id;
    public PropData PropData;
    public int PropCount { get; set; }

    public Prop(PropId id, PropData data)
    {
        Id = id;
        PropData = data;
    }

    public string SpriteNameText
    {
        get { return "prop_" + PropData.ID; }
    }

    public string NameText
    {
        get { return TextManager.GetText("prop_name_" + PropData.ID); }
    }
}

/// <summary>
/// A prop's table row; Value is the prop's effect, for a march token the seconds it saves.
/// </summary>
public class PropData
{
    public int ID;
    public int Value;
}
