/// <summary>
/// Hero group page, also opened from the attack-city page.
/// </summary>
public class HeroGroupUI : BaseUI
{
    public void EnterMeFromAttackCityPage()
    {
        SetPageVisible(true);
    }
}
