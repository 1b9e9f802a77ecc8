using System;
using System.Collections.Generic;

/// <summary>
/// The logged-in player, filled from the login reply (GameSystem).
/// </summary>
public class Player
{
    public static Player Instance = new Player();

    public static int UID;
    public static string PlayerName;
    public static int ServerId;
    public static int HeadIconId;
    public static int FamilyId;
    // null when the player has no family.
    public static Family Family;
    // Cities open for the attack-city war.
    public static List<int> OpendACCityId = new List<int>();
    // 0 for the world faction battle, else the state one.
    public static int WorldOrStateFactionBattle;

    private static int leftPreAttackCityFightCount;

    public event Action Event_PreAttackCityFightCountChanged;

    public static int LeftPreAttackCityFightCount
    {
        get { return leftPreAttackCityFightCount; }
        set
        {
            leftPreAttackCityFightCount = value;
            if (Instance.Event_PreAttackCityFightCountChanged != null)
            {
                Instance.Event_PreAttackCityFightCountChanged();
            }
        }
    }

    public static RelationshipType CheckRelationship(int uid)
    {
        if (uid == UID)
        {
            return RelationshipType.self;
        }
        if (Family != null && Family.MemberUids.Contains(uid))
        {
            return RelationshipType.family;
        }
        return RelationshipType.enemy;
    }
}

/// <summary>
/// The player's family. Position: 1 owner, 2 deputy, 3 member.
/// </summary>
public class Family
{
    public int Id;
    public string Name;
    public int Position;
    public List<int> OwnCityList = new List<int>();
    public List<int> MemberUids = new List<int>();

    // The city the family has declared war on, 0 for none.
    public int DeclareWarCityId { get; set; }
}
