using UnityEngine;

/// <summary>
/// Soldier figure of a battle army, drawn with the soldier's sprite.
/// </summary>
public class BattleArmyItem : MonoBehaviour
{
    public UISprite soldierSprite;

    private Soldier soldier;

    public Soldier Soldier
    {
        set
        {
            soldier = value;
            soldierSprite.spriteName = soldier.SpriteNameText;
        }
    }

    public SoldierId SoldierId
    {
        get { return soldier.Id; }
    }
}
