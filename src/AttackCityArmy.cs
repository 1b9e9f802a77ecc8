/*
 * Shows one army unit on the attack-city view. Setting SoldierId builds a Soldier for the
 * BattleArmyItem and picks a random leader figure, and SetLeader keeps only one of the first four
 * leaders entries active.
 */
using UnityEngine;
using GOLib.Tool;

public class AttackCityArmy : MonoBehaviour {

    public GameObject[] leaders;
    public BattleArmyItem battleArmyItem;

    public SoldierId SoldierId
    {
        set
        {
            Soldier soldier = new Soldier(value, true);
            battleArmyItem.Soldier = soldier;
            RandomLeader();
        }
        get
        {
            return battleArmyItem.SoldierId;
        }
    }


    public void SetLeader(ACArmyLeader armyLeader)
    {
        // Assumes leaders holds at least four objects, indexed by the ACArmyLeader value.
        for (int i = 0; i < 4; i++)
        {
            leaders[i].SetActive(false);
        }
        leaders[(int)armyLeader].SetActive(true);
    }


    public void RandomLeader()
    {
        ACArmyLeader armyLeader = (ACArmyLeader)RandomTool.IntRange(0, 3);
        SetLeader(armyLeader);
    }


	// Use this for initialization
	void Start () {
        RandomLeader();
	}
}
