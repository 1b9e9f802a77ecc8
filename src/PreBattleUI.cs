using SimpleJson;

/// <summary>
/// Keeps what the battle page shows: the battle type, the target's name and the server's battle
/// info.
/// </summary>
public class PreBattleUI : BaseUI
{
    public BattleType BattleType { get; set; }
    public string PreAttackCityTarget { get; set; }
    public JsonObject BattleInfo { get; private set; }

    public void FightCallback(JsonObject battleInfo)
    {
        BattleInfo = battleInfo;
    }
}
