using System;

/// <summary>
/// The player's own city; setting a new level raises Event_LevelChanged.
/// </summary>
public class City
{
    public static City Instance = new City();

    private static int cityLevel;

    public event Action Event_LevelChanged;

    public static int CityLevel
    {
        get { return cityLevel; }
        set
        {
            if (cityLevel != value)
            {
                cityLevel = value;
                if (Instance.Event_LevelChanged != null)
                {
                    Instance.Event_LevelChanged();
                }
            }
        }
    }
}
