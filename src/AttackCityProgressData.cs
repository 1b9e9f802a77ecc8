/// <summary>
/// Plain data for one attack-city round: both sides' names, deaths and power, the winner, and
/// whether to show the result.
/// </summary>
public class AttackCityProgressData {
    public int roundId;
    public int pkLogId;
    public string attackerName;
    public string defencerName;
    public int atkDeadCount;
    public int defDeadCount;
    public int atkPower;
    public int defPower;
    public bool atkIsWin;
    public bool needShowResult;
}
