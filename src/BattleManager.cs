public static class BattleManager
{
    // Whether the player is the attacker of the battle being shown.
    public static bool iAmAttacker;
}
