using UnityEngine;

/// <summary>
/// One soldier type in the siege army arrangement: name, sprite, prepared count and power, and
/// its battle position in the number label while it is selected.
/// </summary>
public class ArmyGroupItem : MonoBehaviour
{
    public UILabel nameLabel;
    public UISprite soldierSprite;
    public UILabel countLabel;
    public UILabel fightingPowerLabel;
    public UILabel numLabel;

    private Soldier soldier;

    public SoldierStorage SoldierStorage { get; private set; }

    public string NumLabel
    {
        get { return numLabel.text; }
        set
        {
            numLabel.text = value;
            numLabel.gameObject.SetActive(true);
        }
    }

    public void Reset(Soldier whichSoldier, int opType)
    {
        soldier = whichSoldier;
        SoldierStorage = whichSoldier.AttackCityPreparedSoldierStorage;
        SoldierStorage.Event_FightingPower_Changed += UpdateAll;
        SoldierStorage.Event_IsSelected_Changed += UpdateAll;
    }

    public void UpdateAll()
    {
        nameLabel.text = soldier.NameText;
        soldierSprite.spriteName = soldier.SpriteNameText;
        countLabel.text = SoldierStorage.PopulationCount.ToString();
        fightingPowerLabel.text = SoldierStorage.FightingPower.ToString();
        bool selected = SoldierStorage.IsSelected && GameSystem.NewPkSoldiers.ContainsKey(soldier.Id);
        numLabel.text = selected ? GameSystem.NewPkSoldiers[soldier.Id].ToString() : string.Empty;
        numLabel.gameObject.SetActive(selected);
    }

    // The storage's IsSelected event runs UpdateAll, which clears the number label.
    public void ClearSelectState()
    {
        SoldierStorage.IsSelected = false;
    }

    /// <summary>
    /// Selecting gives the soldier the next battle position (GameSystem.attackCityArmyBattlePos,
    /// the highest one given so far, plus 1); a second click takes it away again.
    /// </summary>
    public void SelectOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        if (GameSystem.NewPkSoldiers.Remove(soldier.Id))
        {
            ClearSelectState();
        }
        else
        {
            GameSystem.NewPkSoldiers.Add(soldier.Id, ++GameSystem.attackCityArmyBattlePos);
            SoldierStorage.IsSelected = true;
        }
        AttackCityUI.instance.UpdateSaveDialogStateForPkArmys();
    }
}
