using UnityEngine;

/// <summary>
/// Row of a battle: an attack-city round (number, both names, powers and dead counts; the winner
/// once ShowResult finds the round resolved) or a faction battle PK log (both players, the
/// winner: 1 the first, 2 the second).
/// </summary>
public class AttackCityProgressItem : MonoBehaviour
{
    public UILabel roundLabel;
    public UILabel attackerNameLabel;
    public UILabel defencerNameLabel;
    public UILabel attackerPowerLabel;
    public UILabel defencerPowerLabel;
    public UILabel attackerDeadLabel;
    public UILabel defencerDeadLabel;
    public GameObject attackerWin;
    public GameObject defencerWin;

    private AttackCityProgressData data;

    public void SetAttackCityData(AttackCityProgressData progressData)
    {
        data = progressData;
        roundLabel.text = data.roundId.ToString();
        attackerNameLabel.text = data.attackerName;
        defencerNameLabel.text = data.defencerName;
        attackerPowerLabel.text = data.atkPower.ToString();
        defencerPowerLabel.text = data.defPower.ToString();
        attackerDeadLabel.text = data.atkDeadCount.ToString();
        defencerDeadLabel.text = data.defDeadCount.ToString();
        ShowResult();
    }

    public void ShowResult()
    {
        attackerWin.SetActive(data.needShowResult && data.atkIsWin);
        defencerWin.SetActive(data.needShowResult && !data.atkIsWin);
    }

    public void SetFactionBattleData(FactionPKLogData logData)
    {
        roundLabel.text = string.Empty;
        attackerNameLabel.text = string.Format("{0}{1} {2}", logData.serverid1, TextManager.GetText("server_short"), logData.nick1);
        defencerNameLabel.text = string.Format("{0}{1} {2}", logData.serverid2, TextManager.GetText("server_short"), logData.nick2);
        attackerPowerLabel.text = string.Empty;
        defencerPowerLabel.text = string.Empty;
        attackerDeadLabel.text = string.Empty;
        defencerDeadLabel.text = string.Empty;
        attackerWin.SetActive(logData.winner == 1);
        defencerWin.SetActive(logData.winner == 2);
    }
}
