/*
 * Drives the attack-city page during and after the war. Open puts a GetAttackCityState reply with
 * the given phase ahead of the test's own replies, and the clicks of city 1 and of the help tip
 * come next; replies that are not scripted fall back to defaults such as troops 501, 502 and 504.
 * InWar builds the gate's battle rounds and Summary the city summary; Rows, Armies and Card then
 * read what the page built. The replay tests advance the engine clock with Run("wait n"), which
 * moves the rounds on in 15 s steps.
 */
using System.Linq;
using SimpleJson;
using UnityEngine;
using Xunit;
using static TestScene;

// Attack city AC10-AC18 (force fight, attacking a troop, recall, the battle replay, ranking, daily
// reward, the family's city view, leaving, hero group), started as a player does: the world map's
// city click (city 1, an enemy city of the login in replies.json), then the page's own buttons.
public class AttackCityWarTests
{
    static AttackCityUI Open(int phase, params string[] replies)
    {
        // Only the test's own replies go through J; the phase reply is written as plain JSON.
        TestScene.Start(new[] { "GetAttackCityState", "{\"code\":0,\"phase\":" + phase + "}" }.Concat(replies.Select(J)).ToArray());
        Run("WorldMapUI.CityOnClick 1", "ConfirmDialog.YesOnClick");
        return UI;
    }

    static AttackCityArmyItem Card(int troopId)
    {
        // The first card with that troop id on the attacker list; First throws if there is none.
        return UI.preAttackerList.GetComponentsInChildren<AttackCityArmyItem>().First(i => i.TroopId == troopId);
    }

    // The replay's rows in round order, each with its shown result: A attacker won, D defender won,
    // - not yet resolved.
    static string Rows()
    {
        // Rows are sorted as strings, so the result does not depend on the order of the list's
        // children.
        return string.Join(" ", UI.attackProgressList.GetComponentsInChildren<AttackCityProgressItem>()
            .Select(i => i.roundLabel.text + (i.attackerWin.activeSelf ? "A" : i.defencerWin.activeSelf ? "D" : "-")).OrderBy(r => r));
    }

    static AttackCityArmy[] Armies()
    {
        return UI.armyContainer.GetComponentsInChildren<AttackCityArmy>();
    }

    // A gate's war data: the siege started `ago` seconds before the login's server time; rounds
    // "AD" = round 1 won by the attacker, round 2 by the defender.
    static string InWar(int ago, string rounds = "ADA", int atkTotal = 30000, int defTotal = 25000)
    {
        // Each character of rounds is one round. Attacker power is 9100 + i, and defender power is
        // 1200, 6200, 11200 for rounds 1 to 3, which are the amounts the running totals lose.
        string data = string.Join(",", rounds.Select((r, i) => "{'round':" + (i + 1) + ",'pkLogid':" + (9001 + i) + ",'atkNick':'A" + i + "','defNick':'D" + i
            + "','atkPower':" + (9100 + i) + ",'defPower':" + (1200 + i * 5000) + ",'atkDead':1,'defDead':2,'atkIsWin':" + (r == 'A' ? 1 : 0) + "}"));
        // A negative ago puts the siege start after T0, which is still to come.
        return "{'code':0,'tSiegeStart':" + (T0 - ago * 1000L) + ",'atkPowerTotal':" + atkTotal + ",'defPowerTotal':" + defTotal + ",'data':[" + data + "]}";
    }

    static string Summary(int cityNo, int totalPKRound = 4, int warResult = 0)
    {
        // totalPKRound and warResult feed the final prompt, which depends on them.
        return "{'code':0,'cityNo':" + cityNo + ",'warResult':" + warResult + ",'nRecall':1,'nRank':1,'totalPKRound':" + totalPKRound + ",'dailyReward':1,'ownerFamilyId':11,"
            + "'ownerServerId':1,'ownerFamilyName':'Red Wolves','icon':3,'outline':1,'iconStr':'R','declare':[],'gateArmys':{},'tSendArmyEnd':" + T0 + ",'tSiegeStart':" + T0 + ",'logs':[]}";
    }

    [Fact]
    public void ForceFightAttacksTheGatesLastTroopWithTheSavedArmyAndReportsTheWinner()
    {
        Open(2);
        Run("AttackCityUI.CityGateOnClick 1", "AttackCityUI.ArmysPageForceFightButtonOnClick 0");
        Assert.Equal("Use a force order to attack the last troop?", Dialog());
        Run("ConfirmDialog.YesOnClick");
        // The saved siege army (fetched when the page was first set up) is the attacker.
        Assert.Equal("{\"troopId\":504,\"peerUid\":2007,\"power\":14500,\"defName\":\"Cao Ren\"}", Sent("AttackCityForceFight").ToString());
        Assert.True(UISystem.Instance.battleUI.IsVisible);
        Assert.Equal("Cao Ren", UISystem.Instance.battleUI.targetLabel.text);
        Assert.Equal(BattleType.PreAttackCity, UISystem.Instance.preBattleUI.BattleType);
        Assert.Equal("[{\"type\":1,\"rid\":5,\"num\":50}]", UISystem.Instance.preBattleUI.BattleInfo["ress"].ToString());
        // The fight spends a force order and moves the saved army out of the barracks, leaving
        // 2003's 200 soldiers; hero 1 goes to the siege storage.
        Assert.Equal(1, GameSystem.Resources[ResourceId.ForceOrder].ResourceCount);
        Assert.Equal(0, GameSystem.Soldiers[(SoldierId)2001].PopulationCount);
        Assert.Equal(0, GameSystem.Soldiers[(SoldierId)2002].PopulationCount);
        Assert.Equal(200, GameSystem.Soldiers[(SoldierId)2003].PopulationCount);
        Assert.Equal(new[] { 1 }, GameSystem.MyAttackCityStorage.Heros.Select(h => (int)h.Id));
        Assert.Equal("{\"troopId\":501,\"power\":7400}", Sent("UpdatePreFightWinnerForce").ToString());
        Assert.Equal(2, GameServer.Sent.Count(p => p.Key == "GetCityGatePreWarData"));
        // Afterwards both the gate list and the summary are fetched again, the summary with
        // refresh 1.
        Assert.Equal(1, System.Convert.ToInt32(Sent("GetCitySummery")["refresh"]));
    }

    /// <summary>
    /// Without an order, the refusal comes before the confirm; on city 2 the gate's attack list is
    /// empty, so the refusal comes after the confirm.
    /// </summary>
    [Theory]
    [InlineData(0, 1, "You need a force order.")]
    [InlineData(2, 2, "There is no troop to attack.")]
    public void ForceFightNeedsAnOrderAndATroopOnTheAttackList(int orders, int cityNo, string dialog)
    {
        Open(2);
        Run("WorldMapUI.CityOnClick " + cityNo, "AttackCityUI.CityGateOnClick 1");
        GameSystem.Resources[ResourceId.ForceOrder].SetCount(orders);
        Run("AttackCityUI.ArmysPageForceFightButtonOnClick 0");
        if (orders > 0)
        {
            Run("ConfirmDialog.YesOnClick");
        }
        Assert.Equal(dialog, Dialog());
        Assert.Null(Sent("AttackCityForceFight"));
    }

    [Fact]
    public void AttackingAnEnemyTroopListsOnlyTheOwnArrivedTroopsToChooseFrom()
    {
        AttackCityUI ui = Open(2);
        Run("AttackCityUI.CityGateOnClick 1");
        Card(504).ButtonAttackHimOnClick();
        PreAttackCityDetailContent content = ui.preAttackCityDetailContent;
        Assert.True(content.gameObject.activeSelf);
        Assert.Equal("Cao Ren", content.targetNameLabel.text);
        Assert.Equal("Force: 15000", content.targetFightForceLabel.text);
        // Troop 502 has not arrived, so only 501 is listed to choose from, with its battle order.
        AttackCityArmyItem mine = content.myArmyList.GetComponentsInChildren<AttackCityArmyItem>().Single();
        Assert.Equal(501, mine.TroopId);
        Assert.Equal("Battle order 1", mine.arriveTimeLabel.text);
        mine.ButtonSelectOnClick();
        Assert.True(mine.selectButton.Press);
    }

    [Fact]
    public void AttackingWithNoOwnTroopArrivedGivesTheDialog()
    {
        // The own troop arrives 60 s after T0, and the enemy troop is there, with its protection
        // ending at T0.
        AttackCityUI ui = Open(2, "GetCityGatePreWarData", "{'code':0,'data':[{'boshu':1,'serverid':1,'uid':1001,'troopid':502,'nick':'Liu Bei','teamName':'Red Wolves','power':6400,"
            + "'icon':20001,'tArrive':" + (T0 + 60000) + "},{'boshu':2,'serverid':2,'uid':2007,'troopid':504,'nick':'Cao Ren','teamName':'Iron Tigers','power':15000,'icon':20003,"
            + "'tArrive':" + T0 + ",'tProtect':" + T0 + "}]}");
        Run("AttackCityUI.CityGateOnClick 1");
        Card(504).ButtonAttackHimOnClick();
        Assert.Equal("None of your troops has arrived yet.", Dialog());
        // The refusal dialog has no yes button, and the detail page stays closed.
        Assert.False(UISystem.Instance.confirmDialog.buttonYes.activeSelf);
        Assert.False(ui.preAttackCityDetailContent.gameObject.activeSelf);
    }

    [Fact]
    public void RecallListsOwnTroopsThenReturnsSoldiersAndHeroes()
    {
        AttackCityUI ui = Open(2);
        Run("AttackCityUI.ButtonRecallOnClick 0");
        AttackCityArmyItem[] items = ui.recallArmyList.GetComponentsInChildren<AttackCityArmyItem>();
        // A troop without a hero is shown with a soldiers label instead of a leader's name.
        Assert.Equal(new[] { "Leader:Guan Yu Force: 8400", "Leader:Soldiers Force: 2250" }, items.Select(i => i.leaderNameLabel.text + " " + i.recallFightForceLabel.text));
        // Hero 1 is placed in the siege storage first, so the recall can be checked to return it.
        GameSystem.MyAttackCityStorage.AddHero(GameSystem.Heros[(HeroId)1]);
        Run("AttackCityUI.RecallArmyPageRecallButtonOnClick 0");
        Assert.Equal(900, GameSystem.Soldiers[(SoldierId)2001].PopulationCount);
        Assert.Equal(350, GameSystem.Soldiers[(SoldierId)2003].PopulationCount);
        Assert.Empty(GameSystem.MyAttackCityStorage.Heros);
        Assert.False(ui.buttonRecallArmy.activeSelf);
        Assert.False(ui.recallArmyPage.activeSelf);
        Assert.Equal("Your troops are coming home.", Dialog());
    }

    // Opened 20 s into the siege: round 1 is history, round 2 is replayed.
    [Fact]
    public void BattleReplayPlaysTheRoundsOnTheClockWithTotalsLogsAndTheFinalPrompt()
    {
        // 20 s into the siege at 15 s per round, round 2 is playing. The defender total already
        // lost round 1's 1200 (25000 - 1200 = 23800), and the log holds only finished rounds.
        AttackCityUI ui = Open(4, "GetCityGateInWarData", InWar(20, "ADA", 30000, 25000), "GetCitySummery", Summary(1).Replace("'logs':[]",
            "'logs':[{'round':1,'gate':1,'atkNick':'A0','defNick':'D0','atkIsWin':1},{'round':2,'gate':1,'atkNick':'A1','defNick':'D1','atkIsWin':0}]"));
        Run("AttackCityUI.CityGateOnClick 1");
        Assert.True(ui.battleField.activeSelf);
        Assert.False(ui.cityPage.activeSelf);
        Assert.Equal("1A", Rows());
        Assert.Equal("30000", ui.totalAttackFightForceLabel.text);
        Assert.Equal("23800", ui.totalDefenceFightForceLabel.text);
        Assert.Equal("Round 1, East gate: A0 defeated D0\n", ui.cityLogsLabel.text);
        foreach (AttackCityArmy army in Armies())
        {
            // Every army shows exactly one of its first four leaders.
            Assert.Equal(1, army.leaders.Take(4).Count(l => l.activeSelf));
        }
        Run("wait 1.4");
        Assert.Equal("1A", Rows());
        Assert.False(ui.warMaskSmoke.isPlaying);
        Run("wait 0.6");
        // The round 2 row and the smoke appear 22 s in, not at 21.4 s.
        Assert.Equal("1A 2-", Rows());
        Assert.True(ui.warMaskSmoke.isPlaying);
        Assert.Equal(2, Armies().Length);
        Assert.True(Armies().All(a => Mathf.Abs(a.transform.localPosition.x) < 200f));
        Run("wait 13.1");
        Assert.Equal("1A 2D", Rows());
        // The defender won round 2, so the attacker total loses 9101: 30000 - 9101 = 20899.
        Assert.Equal("20899", ui.totalAttackFightForceLabel.text);
        Assert.EndsWith("Round 2, East gate: D1 defeated A1\n", ui.cityLogsLabel.text);
        Run("wait 15");
        Assert.Equal("1A 2D 3A", Rows());
        // Round 3 is won by the attacker, so 23800 - 11200 = 12600; the siege is over, the smoke
        // stops and one army is mirrored.
        Assert.Equal("12600", ui.totalDefenceFightForceLabel.text);
        Assert.Equal("The gate has fallen.", ui.battleFieldPrompt.text);
        Assert.False(ui.warMaskSmoke.isPlaying);
        Assert.Single(Armies(), a => a.transform.localScale.x < 0);
    }

    // The round being replayed is the siege's time over 15 s (0 for a start still to come); the
    // rounds before it are listed at once with their results; Result lists every round.
    [Theory]
    [InlineData(4, 14, "", "")]
    [InlineData(4, 15, "1A", "")]
    [InlineData(4, 47, "1A 2D 3A", "The gate has fallen.")]
    [InlineData(4, -30, "", "")]
    [InlineData(5, -30, "1A 2D 3A", "The gate has fallen.")]
    public void RoundIndexComesFromTheSiegeStart(int phase, int ago, string rows, string prompt)
    {
        // 14 s gives round index 0, 15 s gives 1 and 47 s gives 3, which is all three rounds. In
        // phase 5 every round is listed even though the start is 30 s away.
        AttackCityUI ui = Open(phase, "GetCityGateInWarData", InWar(ago));
        Run("AttackCityUI.CityGateOnClick 1");
        Assert.Equal(rows, Rows());
        Assert.Equal(prompt, ui.battleFieldPrompt.text);
    }

    // A loser's power larger than the side's total leaves 0; the inner city never shows totals.
    [Theory]
    [InlineData(1, "500", "900", "0")]
    [InlineData(5, "?????", "?????", "?????")]
    public void RunningTotalsStopAtZeroAndStayHiddenForTheInnerCity(int gate, string atk, string def, string defAfter)
    {
        // Defender total 900 against a lost power of 1200: the total stops at 0 instead of going
        // negative.
        AttackCityUI ui = Open(4, "GetCityGateInWarData", InWar(0, "A", 500, 900));
        Run("AttackCityUI.CityGateOnClick " + gate);
        Assert.Equal(atk, ui.totalAttackFightForceLabel.text);
        Assert.Equal(def, ui.totalDefenceFightForceLabel.text);
        Run("wait 15.1");
        Assert.Equal("1A", Rows());
        Assert.Equal(atk, ui.totalAttackFightForceLabel.text);
        Assert.Equal(defAfter, ui.totalDefenceFightForceLabel.text);
    }

    // The last round is the siege's last (totalPKRound): the war result decides; else the last
    // round's winner does. No round at all: the empty side or the inner city's result.
    [Theory]
    [InlineData(1, 1, 1, "D", 1, 1, "The gate fell; both sides withdraw.")]
    [InlineData(5, 1, 1, "D", 1, 1, "All defenders have fallen.")]
    [InlineData(1, 1, 2, "A", 1, 1, "The gate stands.")]
    [InlineData(5, 1, 2, "A", 1, 1, "All attackers have fallen.")]
    [InlineData(1, 4, 0, "A", 1, 1, "The gate has fallen.")]
    [InlineData(5, 4, 0, "A", 1, 1, "All defenders have fallen.")]
    [InlineData(1, 4, 0, "D", 1, 1, "The gate stands.")]
    [InlineData(5, 4, 0, "D", 1, 1, "All attackers have fallen.")]
    [InlineData(1, 4, 0, "", 0, 1, "No attacker at this gate.")]
    [InlineData(1, 4, 0, "", 1, 0, "No defender at this gate.")]
    [InlineData(5, 4, 1, "", 1, 1, "No defender left in the inner city.")]
    [InlineData(5, 4, 2, "", 1, 1, "No attacker reached the inner city.")]
    public void FinalPromptFollowsTheLastRoundAndTheWarResult(int gate, int totalPKRound, int warResult, string rounds, int atk, int def, string prompt)
    {
        // With totalPKRound 1, the one round is the siege's last, so warResult overrides the
        // round: 1 means the gate fell even after a defender win. With 4, the round winner
        // decides. Without rounds, the side with power 0, or warResult at gate 5, picks the text.
        AttackCityUI ui = Open(5, "GetCityGateInWarData", InWar(0, rounds, atk, def), "GetCitySummery", Summary(1, totalPKRound, warResult));
        Run("AttackCityUI.CityGateOnClick " + gate);
        Assert.Equal(prompt, ui.battleFieldPrompt.text);
    }

    [Fact]
    public void RankPageShowsRowsSelfInfoAndFinalBlowAndTheRewardIsClaimedOnce()
    {
        AttackCityUI ui = Open(5);
        Assert.True(ui.buttonRank.activeSelf);
        Run("AttackCityUI.ButtonRankOnClick 0");
        RankingUI ranking = UISystem.Instance.rankingUI;
        Assert.True(ranking.IsVisible);
        // The rows are listed as rank, server, name and kills, and the final blow line repeats the
        // top dealer.
        Assert.Equal("1. 1S Liu Bei 520\n2. 3S Sun Ce 410\n3. 2S Cao Ren 300\n", ranking.rankListLabel.text);
        Assert.Equal("1S Liu Bei 520", ranking.koRankingLabel.text);
        Assert.Equal("Kills: 520  Rank: 1", ui.selfRankInfo1.text);
        Assert.Equal("Kills: 520  Rank reward: 500", ui.selfRankInfo2.text);
        Assert.Equal("Final blow reward: 200", ui.selfRankInfo3.text);
        Assert.True(ui.rankPageBar.activeSelf && ui.rankBarInfo.activeSelf);
        Assert.False(ui.rankRewardButtonState.Press);
        // Claiming marks the button pressed; a second click is refused without another
        // AcRankReward request.
        Run("AttackCityUI.ButtonRankRewardOnClick 0");
        Assert.Equal("Gold x500\nMarch token x2\n", UISystem.Instance.rewardDialog.itemsLabel.text);
        Assert.True(ui.rankRewardButtonState.Press);
        Run("RewardDialog.CloseOnClick", "AttackCityUI.ButtonRankRewardOnClick 0");
        Assert.Equal("You have already claimed this reward.", Dialog());
        Assert.Single(GameServer.Sent, p => p.Key == "AcRankReward");
        Run("ConfirmDialog.YesOnClick", "RankingUI.CloseOnClick");
        // Closing the ranking also hides the rank bar and the page bottom.
        Assert.False(ranking.IsVisible || ui.rankPageBar.activeSelf || ui.pageBottom.activeSelf);
    }

    // Rank rewards by range (type-1 rows 1, 2-3, 4-10); the final-blow line only for its dealer.
    [Theory]
    [InlineData(1, 1001, "500", true)]
    [InlineData(2, 2007, "300", false)]
    [InlineData(3, 1001, "300", true)]
    [InlineData(4, 2007, "100", false)]
    [InlineData(10, 2007, "100", false)]
    [InlineData(11, 2007, "0", false)]
    [InlineData(0, 2007, "0", false)]
    public void RankRewardFollowsTheRangesAndFinalBlowGoesToItsDealer(int rank, int koUid, string reward, bool koLine)
    {
        // The final blow goes to winuid; only 1001 gets the line. Rank 1 gets 500, ranks 2 to 3
        // get 300, ranks 4 to 10 get 100, and 11 or 0 get 0.
        AttackCityUI ui = Open(5, "AcRankData", "{'code':0,'rank':[],'kill':{'winuid':" + koUid + ",'nkill':9,'uid':" + koUid + ",'nick':'K','icon':1,'serverid':1,'teamid':1},"
            + "'self':{'urank':" + rank + ",'ukill':7,'isrecv':0}}");
        Run("AttackCityUI.ButtonRankOnClick 0");
        Assert.Equal("Kills: 7  Rank reward: " + reward, ui.selfRankInfo2.text);
        Assert.Equal(koLine, ui.selfRankInfo3.gameObject.activeSelf);
        // The rank bar shows only for a real rank, above 0.
        Assert.Equal(rank > 0, ui.rankBarInfo.activeSelf);
    }

    [Fact]
    public void DailyRewardIsClaimedShownAndItsButtonHidden()
    {
        AttackCityUI ui = Open(2);
        Assert.True(ui.buttonDailyReward.activeSelf);
        Run("AttackCityUI.ButtonDailyRewardOnClick 0");
        // The claim sends city 1; the food is added to resource 1, and the button is hidden at
        // once.
        Assert.Equal(1, System.Convert.ToInt32(Sent("AcDailyReward")["cityNo"]));
        Assert.True(UISystem.Instance.rewardDialog.gameObject.activeSelf);
        Assert.Equal("Food x1000\n", UISystem.Instance.rewardDialog.itemsLabel.text);
        Assert.Equal(6000, GameSystem.Resources[(ResourceId)1].ResourceCount);
        Assert.False(ui.buttonDailyReward.activeSelf);
        Run("RewardDialog.CloseOnClick");
        Assert.False(UISystem.Instance.rewardDialog.gameObject.activeSelf);
    }

    // The family page opens its own city over itself once the summary is OK: the world map stays.
    [Fact]
    public void FamilyCityViewOpensOverTheFamilyPageAndCloses()
    {
        // The first summary fails (code 9), so the first click of the own city leaves the page
        // closed.
        TestScene.Start("GetCitySummery", J("[{'code':9}," + Summary(2) + "]"));
        Run("FamilyUI.OwnCityOnClick 2");
        Assert.False(UI.IsVisible);
        Run("FamilyUI.OwnCityOnClick 2");
        AttackCityUI ui = UI;
        Assert.True(ui.IsVisible && ui.cityPage.activeSelf);
        // The family page asks for the summary with isOwnCity set, and the page turns on
        // attack-city mode.
        Assert.True(System.Convert.ToBoolean(Sent("GetCitySummery")["isOwnCity"]));
        Assert.Equal("Xuchang", ui.cityNameLabel.text);
        Assert.Equal("1S Red Wolves", ui.cityFamilyLabel.text);
        Assert.Equal("Declaring war", ui.acStateLabel.text);
        Assert.True(ui.glowBlue.activeSelf);
        Assert.True(GameSystem.AttackCityMode);
        Assert.True(UISystem.Instance.worldMapUI.IsVisible);
        // Closing from the family page ends attack-city mode and leaves the world map open.
        Run("AttackCityUI.ClosePageForFamilyUsed");
        Assert.False(ui.IsVisible || GameSystem.AttackCityMode);
        Assert.True(UISystem.Instance.worldMapUI.IsVisible);
    }

    [Fact]
    public void LeavingClosesTheSendRegionThenTheGateThenThePageWithHelpOnTheWay()
    {
        AttackCityUI ui = Open(2);
        Run("AttackCityUI.CityGateOnClick 1", "AttackCityUI.ArmysPageArrangeTroopsButtonOnClick 0", "AttackCityUI.ArmysPageHelpOnClick");
        Assert.Equal("Pick soldier types in battle order; save to keep the arrangement.", Dialog());
        // Each level has its own help. Closing the send region asks for the gate list again but
        // keeps the gate page.
        Run("ConfirmDialog.YesOnClick", "AttackCityUI.ArmysPageCloseOnClick 0", "AttackCityUI.ArmysPageHelpOnClick");
        Assert.False(ui.sendArmyRegion.activeSelf);
        Assert.True(ui.armysPage.activeSelf);
        Assert.Equal(2, GameServer.Sent.Count(p => p.Key == "GetCityGatePreWarData"));
        Assert.Equal("Troops at this gate fight in battle order.", Dialog());
        Run("ConfirmDialog.YesOnClick", "AttackCityUI.ArmysPageCloseOnClick 0");
        Assert.False(ui.armysPage.activeSelf);
        Assert.True(ui.cityPage.activeSelf);
        Run("AttackCityUI.RecallArmysPageHelpOnClick");
        Assert.Equal("Recalled troops come home with their heroes.", Dialog());
        Run("ConfirmDialog.YesOnClick", "AttackCityUI.HelpOnClick");
        Assert.Equal("A family declares war, sends troops to the gates, and the battle decides the city's owner.", Dialog());
        Run("ConfirmDialog.YesOnClick", "AttackCityUI.CloseOnClick 0");
        // The last close leaves attack-city mode and shows the main, city and world map screens.
        Assert.False(ui.IsVisible || GameSystem.AttackCityMode);
        Assert.True(UISystem.Instance.mainUI.IsVisible && UISystem.Instance.cityUI.IsVisible && UISystem.Instance.worldMapUI.IsVisible);
    }

    [Fact]
    public void HeroGroupButtonOpensTheHeroGroupPageOverTheCity()
    {
        AttackCityUI ui = Open(2);
        Run("AttackCityUI.ButtonHeroGroupOnClick");
        Assert.True(UISystem.Instance.heroGroupUI.IsVisible);
        Assert.True(ui.IsVisible);
        // Closing the city page also closes the hero group page opened over it.
        Run("AttackCityUI.CloseOnClick 0");
        Assert.False(UISystem.Instance.heroGroupUI.IsVisible);
    }
}
