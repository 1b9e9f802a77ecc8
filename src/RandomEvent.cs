/// <summary>
/// One random event drawn by the slot machine. heroState: 0 the hero is the player's, 1 it was
/// recruited, 2 it was upgraded.
/// </summary>
public class RandomEvent
{
    public RandomEventType type;
    public Resource resource;
    public Hero hero;
    public Prop prop;
    public int heroState;
    public int itemAddCount;
    public bool taskExist;
}

// An event's table row: the city level that unlocks it.
public class EventData
{
    public int CityLevel;
}
