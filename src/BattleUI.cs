using UnityEngine;

/// <summary>
/// Battle page; shows the target that PreBattleUI keeps.
/// </summary>
public class BattleUI : BaseUI
{
    public UILabel targetLabel;

    public override void SetPageVisible(bool visible, int popStackCount = 0, int changeVisibleCount = 0)
    {
        base.SetPageVisible(visible, popStackCount, changeVisibleCount);
        targetLabel.text = UISystem.Instance.preBattleUI.PreAttackCityTarget;
    }
}
