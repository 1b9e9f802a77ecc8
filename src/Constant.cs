/// <summary>
/// Troops a gate holds, and how many variants (numbered from 1) each random-event text has in
/// the text table.
/// </summary>
public static class Constant
{
    public const int AC_GATE_ATTACK_TROOP_COUNT_MAX = 30;
    public const int AC_GATE_DEFENCE_TROOP_COUNT_MAX = 30;

    public const int LOC_EVENT_RESOURCE_GET_MAX_NUMBER = 2;
    public const int LOC_EVENT_RESOURCE_GET2_MAX_NUMBER = 2;
    public const int LOC_EVENT_HERO_OWN_MAX_NUMBER = 2;
    public const int LOC_EVENT_HERO_GET_MAX_NUMBER = 2;
    public const int LOC_EVENT_HERO_UPGRADE_MAX_NUMBER = 2;
    public const int LOC_EVENT_ROBBER_MAX_NUMBER = 2;
    public const int LOC_EVENT_NOTHING_MAX_NUMBER = 3;
    public const int LOC_EVENT_COLLECTION_MAX_NUMBER = 2;
    public const int LOC_EVENT_COMPLETE_MAX_NUMBER = 2;
    public const int LOC_EVENT_DISCOUNT_MAX_NUMBER = 2;
    public const int LOC_EVENT_KILL_ROBBER_MAX_NUMBER = 2;
    public const int LOC_EVENT_PROP_GET_MAX_NUMBER = 2;
    public const int LOC_EVENT_SECRET_SHOP_MAX_NUMBER = 2;
}
