/// <summary>
/// Page for choosing the heroes of a troop.
/// </summary>
public class HeroChoosingUI : BaseUI
{
}
