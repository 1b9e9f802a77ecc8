/// <summary>
/// Family page. Declaring war is the family owner's right (position 1). A city the family holds
/// opens its attack-city view over this page once the city summary arrives.
/// </summary>
public class FamilyUI : BaseUI
{
    public bool CheckHasPermission(FamilyPermission permission)
    {
        return Player.Family != null && Player.Family.Position == 1;
    }

    public void OwnCityOnClick(int cityNo)
    {
        WorldMapUI.OpenAttackCity(cityNo, true, delegate
        {
            UISystem.Instance.attackCityUI.ShowPageForFamilyUsed(cityNo);
        });
    }
}
