/// <summary>
/// Resource ids of the config table. The ids from 900 up are not resources: they name the
/// random-event icons ("resource_{id}") and the slot machine's event rows, so they never clash
/// with a real resource.
/// </summary>
public enum ResourceId
{
    Food = 1,
    Wood = 2,
    Iron = 4,
    Gold = 5,
    Civilian = 6,
    ForceOrder = 7,
    Sword = 101,
    Bow = 102,
    MTGreed = 901,
    Robber = 902,
    Hammer = 903,
    Discount = 904,
    KillRobber = 905,
    GetTask = 906,
    SecretShop = 907,
}

public enum PropId
{
    MovingAccelerationProp = 1006,
}

// Hero and soldier ids come from the config tables and the server.
public enum HeroId
{
}

public enum SoldierId
{
}

public enum RandomEventType
{
    FindResource = 1,
    FindDoubleResource = 2,
    FindHero = 3,
    FindRobber = 4,
    Nothing = 5,
    CrazyCollect = 6,
    FinishBuild = 7,
    ShopDiscount = 8,
    KillRobber = 9,
    GetTask = 10,
    GetProp = 11,
    SecretShopShow = 12,
}

/// <summary>
/// Sound effects; each name is its clip under Sound/. 0 means no sound.
/// </summary>
public enum sfxClipName
{
    sfx_button_press = 1,
    sfx_battle1_1,
    sfx_battle1_2,
    sfx_battle1_3,
    sfx_soldier_confirm,
    sfx_tiger_machine,
    sfx_gain_resource,
    sfx_gain_hero,
    sfx_gain_nothing,
}

public enum BattleType
{
    Store,
    PreAttackCity,
}

public enum RelationshipType
{
    self,
    family,
    enemy,
}

public enum FamilyPermission
{
    declareWar,
}
