public static class Robber
{
    // Whether one of the robbers in the city is the boss.
    public static bool hasBoss;
}
