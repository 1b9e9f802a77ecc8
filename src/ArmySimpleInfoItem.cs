using UnityEngine;

/// <summary>
/// Row of a troop detail: a soldier slot (name, count, sprite, its heroes in subItemTable) or one
/// hero (name, sprite).
/// </summary>
public class ArmySimpleInfoItem : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel countLabel;
    public UISprite iconSprite;
    public UITable subItemTable;

    public object DataObject
    {
        set
        {
            Soldier soldier = value as Soldier;
            if (soldier != null)
            {
                nameLabel.text = soldier.NameText;
                countLabel.text = soldier.AttackCityPreparedSoldierStorage.PopulationCount.ToString();
                iconSprite.spriteName = soldier.SpriteNameText;
            }
            else
            {
                Hero hero = (Hero)value;
                nameLabel.text = hero.NameText;
                countLabel.text = string.Empty;
                iconSprite.spriteName = hero.SpriteNameText;
            }
        }
    }

    public void RepositionChild()
    {
        subItemTable.Reposition();
    }
}
