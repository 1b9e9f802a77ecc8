using System.Collections.Generic;

/// <summary>
/// One soldier type of the siege arrangement sent by SetAtkCityArmys; pos 0 is not in the troop.
/// </summary>
public class SetPreTroopData
{
    public int sid;
    public int num;
    public int pos;
    public List<Hero> heros = new List<Hero>();
}

public class DeclareWarFamily
{
    public int serverId;
    public int familyId;
    public string familyName;
}

public class SelfRankData
{
    public int rank;
    public int kill;
    public bool rewardIsRecv;
}

public class ACRankingData
{
    public int koUid;
    public int nkill;
    public int playerId;
    public string playerName;
    public int playerIcon;
    public int serverid;
    public int teamid;
    public int ranking;
}

/// <summary>
/// A rank reward row: RankingType 1 rewards ranks RankFrom to RankTo, 2 the final blow.
/// </summary>
public class AttackCityRewardData
{
    public int RankingType;
    public int RankFrom;
    public int RankTo;
    public int Reward1Count;
}

public class AttackCityRewardDatas
{
    public List<AttackCityRewardData> list = new List<AttackCityRewardData>();
}

public class NPCCityData
{
    public int CityNo;
    public int State;
    public int Level;
}
