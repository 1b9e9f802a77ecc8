using System;
using System.Collections.Generic;

/// <summary>
/// One soldier type: the player's soldiers of that type at home, or a troop's soldiers built from
/// server data. AttackCityPreparedSoldierStorage is the part prepared for the siege.
/// </summary>
public class Soldier
{
    public SoldierId Id;
    public SoldierStorage AttackCityPreparedSoldierStorage;

    private int level = 1;
    private int populationCount;

    public Soldier(SoldierId id, bool isAttackCity)
    {
        Id = id;
        AttackCityPreparedSoldierStorage = new SoldierStorage(this);
    }

    /// <summary>
    /// Setting the level recomputes the prepared storage's power.
    /// </summary>
    public int Level
    {
        get { return level; }
        set
        {
            level = value;
            AttackCityPreparedSoldierStorage.RefreshFightingPower();
        }
    }

    /// <summary>
    /// A type selected for the siege takes all of its soldiers at home, so the storage follows.
    /// </summary>
    public int PopulationCount
    {
        get { return populationCount; }
        set
        {
            populationCount = value;
            if (AttackCityPreparedSoldierStorage.IsSelected)
            {
                AttackCityPreparedSoldierStorage.PopulationCount = value;
            }
        }
    }

    public string NameText
    {
        get { return TextManager.GetText("soldier_name_" + (int)Id); }
    }

    public string SpriteNameText
    {
        get { return "soldier_" + (int)Id; }
    }
}

/// <summary>
/// Soldiers and heroes of one type set aside for a troop. Power: each soldier gives its type's
/// power times its level, each hero its quality times 100.
/// </summary>
public class SoldierStorage
{
    public event Action Event_FightingPower_Changed;
    public event Action Event_IsSelected_Changed;
    public event Action<Hero> Event_Heros_Changed;

    public List<Hero> Heros = new List<Hero>();

    private int populationCount;
    private bool isSelected;
    private int fightingPower;

    public SoldierStorage(Soldier soldier)
    {
        Soldier = soldier;
    }

    public Soldier Soldier { get; private set; }

    public ArmyGroupItem ArmyGroupItem { get; set; }

    public int FightingPower
    {
        get { return fightingPower; }
    }

    public int PopulationCount
    {
        get { return populationCount; }
        set
        {
            populationCount = value;
            RefreshFightingPower();
        }
    }

    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            isSelected = value;
            PopulationCount = value ? Soldier.PopulationCount : 0;
            if (Event_IsSelected_Changed != null)
            {
                Event_IsSelected_Changed();
            }
        }
    }

    public void SetHerosToList(List<Hero> heros)
    {
        Heros = heros;
        RefreshFightingPower();
        foreach (Hero hero in heros)
        {
            if (Event_Heros_Changed != null)
            {
                Event_Heros_Changed(hero);
            }
        }
    }

    public void RefreshFightingPower()
    {
        int power = populationCount * DataManager.GetSoldierPower(Soldier.Id) * Soldier.Level;
        foreach (Hero hero in Heros)
        {
            power += hero.HeroData.Quality * 100;
        }
        if (power != fightingPower)
        {
            fightingPower = power;
            if (Event_FightingPower_Changed != null)
            {
                Event_FightingPower_Changed();
            }
        }
    }
}
