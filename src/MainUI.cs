/// <summary>
/// The main page (the player's bar over the city and the world map).
/// </summary>
public class MainUI : BaseUI
{
}
