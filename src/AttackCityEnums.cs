/// <summary>
/// The server's attack-city phase numbers.
/// </summary>
public enum AttackCityState
{
    None = 0,
    Close = 1,
    DeclareAndSendArmy = 2,
    PreWar = 3,
    InWar = 4,
    Result = 5,
}

/// <summary>
/// The server's gate numbers, also the gate buttons' tags; 0 is no gate.
/// </summary>
public enum GateId
{
    EastGate = 1,
    SouthGate = 2,
    WestGate = 3,
    NorthGate = 4,
    InnerCity = 5,
}

// One of the four leader figures of AttackCityArmy, 0 to 3.
public enum ACArmyLeader
{
}

public enum OnceHelpTipKey
{
    attackCity,
}

public enum DynamicAtlasEnum
{
    AttackCity,
}

public class DataConst
{
    public enum ACROLE
    {
        ATTACK,
    }

    public enum OPTYPE
    {
        ACTROOP,
    }
}
