/// <summary>
/// Family page. Declaring war is the family owner's right (position 1).
/// </summary>
public class FamilyUI : BaseUI
{
    public bool CheckHasPermission(FamilyPermission permission)
    {
        return Player.Family != null && Player.Family.Position == 1;
    }
}
