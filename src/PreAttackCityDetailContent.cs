/*
 * Shows the enemy target's name and force and lays out one reused card per arrived attacking troop
 * of the player, tracking which card is selected. Init loads the card prefab and hides the panel,
 * so it must run before ShowMyAttackCityArmy.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Before attacking an enemy troop: the target's name and force, and a card for each of the
/// player's arrived attacking troops, one of which can be selected.
/// </summary>
public class PreAttackCityDetailContent : MonoBehaviour
{
    public UILabel targetNameLabel;
    public UILabel targetFightForceLabel;
    public UIGrid myArmyList;

    private GameObject armyItemPrefab;
    private List<AttackCityArmyItem> myArmyItems = new List<AttackCityArmyItem>();

    public void Init()
    {
        // This is UnityEngine.Resources; the prefab is instantiated in ShowMyAttackCityArmy.
        armyItemPrefab = Resources.Load("Prefab/AttackCityArmyItem") as GameObject;
        gameObject.SetActive(false);
    }

    public void ShowMyAttackCityArmy(List<AttackCityArmyItem> myAttackerItems, AttackCityArmyItem attackTarget)
    {
        gameObject.SetActive(true);
        targetNameLabel.text = attackTarget.PlayerName;
        targetFightForceLabel.text = string.Format("{0}: {1}", TextManager.GetText("army_force"), attackTarget.FightForce);
        // Cards are reused; those left over are hidden.
        int count = 0;
        foreach (AttackCityArmyItem my in myAttackerItems)
        {
            // Troops still marching get no card.
            if (my.CheckArrived())
            {
                // A new card is made only when every existing one is in use. Example: 3 cards and
                // 5 arrived troops add 2 cards; a later call with 2 arrived troops hides the other
                // 3.
                if (count == myArmyItems.Count)
                {
                    myArmyItems.Add(NGUITools.AddChild(myArmyList.gameObject, armyItemPrefab).GetComponent<AttackCityArmyItem>());
                }
                AttackCityArmyItem item = myArmyItems[count++];
                item.gameObject.SetActive(true);
                item.SetMyArmyInfoContent(my.Order, my.ServerId, my.PeerUid, my.TroopId, my.PlayerName, my.IconId, my.FightForce, my.ArriveTimeStamp, my.FamilyName, my.IsAttackArmy);
            }
        }
        for (int i = count; i < myArmyItems.Count; i++)
        {
            myArmyItems[i].gameObject.SetActive(false);
        }
        // Passing null releases every card's button, so a fresh list starts with nothing selected.
        SetCurrentSelectedItem(null);
        myArmyList.Reposition();
    }

    public void SetCurrentSelectedItem(AttackCityArmyItem selected)
    {
        foreach (AttackCityArmyItem item in myArmyItems)
        {
            // Exactly the card equal to selected stays pressed; all others are released.
            item.selectButton.Press = item == selected;
        }
    }
}
