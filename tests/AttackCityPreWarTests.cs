/*
 * Drives the attack-city page before the war through scripted server replies. TestScene.Start
 * queues request names with their replies, Run replays clicks by name, and the assertions read
 * labels, button states and the requests recorded in GameServer.Sent. The builders below put
 * together the login, the city summary and the gate list around T0, the login's server time, so
 * every countdown and protection end is an offset from it. Each test first opens city 2 through
 * Open or OpenWith, because UI, Card and Group read the page that this leaves open.
 */
using System.Linq;
using SimpleJson;
using UnityEngine;
using Xunit;
using static TestScene;

// Attack city before the war (AC1-AC9), started from the world map's city click as a player does.
public class AttackCityPreWarTests
{
    /// <summary>
    /// Family fragment that owns city 1 only, with position 1, which passes the leader check
    /// (position 2 fails it in the declare theory), so city 2 is an enemy's city.
    /// </summary>
    const string Enemy = "'position':1,'cities':[1]";

    /// <summary>
    /// tokens becomes the count of prop 1006, which the tests read back as
    /// PropId.MovingAccelerationProp; open defaults to [1,2], so city 2 is open for war unless a
    /// test passes [1].
    /// </summary>
    static string Login(string family, int tokens, string open = "[1,2]")
    {
        // Soldiers 2001, 2002 and 2003 (500, 300 and 200) are the types the arrange page lists;
        // heroes 1 to 3 are available to them.
        return J("{'code':0,'uid':1001,'nick':'Liu Bei','serverid':1,'icon':20001,'serverTime':" + T0 + ",'cityLevel':2,'preFightCount':3,'openCities':" + open + ","
            + "'family':{'id':11,'name':'Red Wolves','members':[1001]," + family + "},'soldiers':[{'sid':2001,'num':500,'lv':2},{'sid':2002,'num':300,'lv':1},"
            + "{'sid':2003,'num':200,'lv':1}],'heros':[1,2,3],'resources':{'7':2},'props':{'1006':" + tokens + "}}");
    }

    /// <summary>
    /// The declare window ends at T0 + 2 h and the siege starts at T0 + 3 h, so the countdowns read
    /// 0d 01:59:xx and 0d 02:59:xx just after opening; gates maps a gate to its flag count, with
    /// three east flags by default.
    /// </summary>
    static string Summary(string declare, string gates = "'1':3", int warResult = 0)
    {
        return J("{'code':0,'cityNo':2,'warResult':" + warResult + ",'nRecall':1,'nRank':1,'totalPKRound':0,'dailyReward':1,'ownerFamilyId':21,'ownerServerId':2,"
            + "'ownerFamilyName':'Iron Tigers','icon':3,'outline':1,'iconStr':'T','declare':[" + declare + "],'gateArmys':{" + gates + "},'tSendArmyEnd':" + (T0 + 7200000)
            + ",'tSiegeStart':" + (T0 + 10800000) + ",'logs':[]}");
    }

    /// <summary>
    /// The login's own family (server 1, family 11) in the declare list, which sending troops
    /// needs; pass "" for no declaration.
    /// </summary>
    const string Declared = "{'serverid':1,'familyid':11,'name':'Red Wolves'}";

    // A card of the gate list: arrival and protection end are offsets from the login's server time.
    static string Troop(int order, int uid, int id, int power, long arrive, long protect = -1000)
    {
        // With uid 1001, the login's own uid, the card is the player's own: it gets speed-up
        // instead of attack. The default protect of -1000 means the protection ended 1 s before
        // T0, so attack is offered.
        return "{'boshu':" + order + ",'serverid':3,'uid':" + uid + ",'troopid':" + id + ",'nick':'P" + uid + "','teamName':'Blue Hawks','power':" + power
            + ",'icon':20002,'tArrive':" + (T0 + arrive) + ",'tProtect':" + (T0 + protect) + "}";
    }

    static string Gate(params string[] troops)
    {
        // Wraps the cards in the reply shape that the GetCityGatePreWarData request expects.
        return J("{'code':0,'data':[" + string.Join(",", troops) + "]}");
    }

    // City 2 from the world map: the own family's city when own, else an enemy city (the family owns
    // city 1); the one-time help tip is closed.
    static AttackCityUI Open(bool own, string declare, params string[] replies)
    {
        // own puts city 2 in the family's city list instead of city 1; the login always carries 5
        // march tokens.
        return OpenWith(Login(own ? "'position':1,'cities':[2]" : Enemy, 5), Summary(declare), replies);
    }

    static AttackCityUI OpenWith(string login, string summary, params string[] replies)
    {
        // The extra replies are queued after Login and GetCitySummery, so they answer requests
        // made later in the test.
        TestScene.Start(new[] { "Login", login, "GetCitySummery", summary }.Concat(replies).ToArray());
        // The dialog confirmed here is the one-time help tip, so the page is on screen when UI is
        // read.
        Run("WorldMapUI.CityOnClick 2", "ConfirmDialog.YesOnClick");
        return UI;
    }

    static int OnScreen(GameObject[] flags)
    {
        // Unused flags are parked at x = -5000 (see the flag theory), so any flag within 2000 of
        // the centre counts as shown.
        return flags.Count(f => Mathf.Abs(f.transform.localPosition.x) < 2000f);
    }

    static AttackCityArmyItem Card(int troopId)
    {
        // Scans engine objects by index with no upper bound, so the card must exist; items parked
        // under UI.recycle belong to an earlier list and are skipped.
        for (int i = 0; ; i++)
        {
            AttackCityArmyItem item = EngineHost.Find<AttackCityArmyItem>(i);
            if (item.TroopId == troopId && item.transform.parent != UI.recycle)
            {
                return item;
            }
        }
    }

    static ArmyGroupItem Group(int sid)
    {
        // The arrange row of one soldier type, reached through that soldier's prepared storage.
        return GameSystem.Soldiers[(SoldierId)sid].AttackCityPreparedSoldierStorage.ArmyGroupItem;
    }

    /// <summary>
    /// The first summary reply is an array: the first request gets code 9 and fails, and a later
    /// one gets the real summary.
    /// </summary>
    [Fact]
    public void CityClickOpensThePageWithOwnerPhaseFamiliesFlagsAndButtons()
    {
        // The first summary fails: the page stays closed over the world map.
        string summary = Summary("{'serverid':3,'familyid':31,'name':'Blue Hawks'},{'serverid':4,'familyid':41,'name':'Gold Cranes'},{'serverid':5,'familyid':51,'name':'Jade Snakes'}");
        TestScene.Start("Login", Login(Enemy, 5), "GetCitySummery", "[{\"code\":9}," + summary + "]");
        Run("WorldMapUI.CityOnClick 2");
        Assert.False(UI.IsVisible);
        Assert.True(UISystem.Instance.worldMapUI.IsVisible);
        // The declaring families are split between two columns in turn: the 1st and 3rd go to
        // label 1, the 2nd to label 2.
        Run("WorldMapUI.CityOnClick 2", "ConfirmDialog.YesOnClick", "WorldMapUI.CityOnClick 2");
        AttackCityUI ui = UI;
        Assert.True(ui.IsVisible);
        // The state is requested only once, however often the city is clicked.
        Assert.Single(GameServer.Sent, p => p.Key == "GetAttackCityState");
        Assert.Equal("Xuchang", ui.cityNameLabel.text);
        Assert.Equal("2S Iron Tigers", ui.cityFamilyLabel.text);
        Assert.Equal("Declaring war", ui.acStateLabel.text);
        Assert.StartsWith("Declaring ends in 0d 01:59:", ui.aCStateCountDownLabel.text);
        Assert.Equal("3S Blue Hawks\n5S Jade Snakes\n", ui.declareWarFamilysLabel1.text);
        Assert.Equal("4S Gold Cranes\n", ui.declareWarFamilysLabel2.text);
        Assert.Equal(3, OnScreen(ui.eastFlags));
        Assert.True(ui.buttonDailyReward.activeSelf && ui.buttonRecallArmy.activeSelf && ui.buttonDeclareWar.activeSelf);
        Assert.False(ui.buttonRank.activeSelf || ui.resultAttackWin.activeSelf || ui.resultDefenceWin.activeSelf);
    }

    [Fact]
    public void PhaseFromTheServerSetsLabelsButtonsAndTheWorldMap()
    {
        // Phase 3 is before the war: the countdown now runs to the siege start at T0 + 3 h, and
        // the reward string reaches the world map.
        AttackCityUI ui = Open(false, "", "GetAttackCityState", J("{'code':0,'phase':3,'cityreward':'800'}"));
        Assert.Equal("Before the war", ui.acStateLabel.text);
        Assert.Equal("Before the war", UISystem.Instance.worldMapUI.acStateLabel.text);
        Assert.Equal("800", UISystem.Instance.worldMapUI.attackCityRewardLabel.text);
        Assert.StartsWith("The war starts in 0d 02:59:", ui.aCStateCountDownLabel.text);
        Assert.False(ui.buttonDeclareWar.activeSelf || ui.buttonRecallArmy.activeSelf);
        Assert.Equal("No family has declared war.", ui.declareWarFamilysLabel1.text);
    }

    [Fact]
    public void DeclareWarAddsTheFamilyAndHidesTheButton()
    {
        AttackCityUI ui = Open(false, "");
        Run("AttackCityUI.DeclareWarOnClick");
        Assert.Equal("Declare war on Xuchang?", Dialog());
        Run("ConfirmDialog.YesOnClick");
        // The confirmed declaration sends city 2 and adds the own family to the list without a new
        // summary.
        Assert.Equal(2, System.Convert.ToInt32(Sent("AcDeclareWar")["cityNo"]));
        Assert.Equal("Your family declared war on Xuchang.", Dialog());
        Assert.Equal("1S Red Wolves\n", ui.declareWarFamilysLabel1.text);
        Assert.False(ui.buttonDeclareWar.activeSelf);
        Assert.Equal(2, Player.Family.DeclareWarCityId);
    }

    /// <summary>
    /// Each refusal is shown before any request: a city missing from openCities, then a member who
    /// is not the leader.
    /// </summary>
    [Theory]
    [InlineData(Enemy, "[1]", "This city is not open for war.")]
    [InlineData("'position':2,'cities':[1]", "[1,2]", "Only the family leader can declare war.")]
    public void DeclareChecksTheOpenCityAndThePermission(string family, string open, string dialog)
    {
        OpenWith(Login(family, 5, open), Summary(""));
        Run("AttackCityUI.DeclareWarOnClick");
        Assert.Equal(dialog, Dialog());
        Run("ConfirmDialog.YesOnClick");
        Assert.Null(Sent("AcDeclareWar"));
    }

    [Fact]
    public void GateShowsAttackersWithTotalsCountsAndButtonsOnly()
    {
        // Two attackers: the own troop arrives in 10 min, and the enemy troop has arrived and is
        // no longer protected.
        AttackCityUI ui = Open(false, Declared, "GetCityGatePreWarData", Gate(Troop(1, 1001, 501, 12800, 600000), Troop(2, 3005, 503, 9100, -1000)));
        Run("AttackCityUI.CityGateOnClick 1");
        // The city belongs to another family, so the gate list is asked for the attacker side.
        Assert.False(System.Convert.ToBoolean(Sent("GetCityGatePreWarData")["defence"]));
        Assert.Equal("East gate", ui.armyPageTitleLabel.text);
        // 12800 + 9100 = 21900; only the owner family sees the defender total, so it is masked,
        // and the count is shown out of 30.
        Assert.Equal("21900", ui.totalAttackFightForceLabel.text);
        Assert.Equal("?????", ui.totalDefenceFightForceLabel.text);
        Assert.Equal("2/30", ui.troopCountLabel.text);
        AttackCityArmyItem mine = Card(501), enemy = Card(503);
        Assert.Equal("Force: 12800", mine.fightForceLabel.text);
        Assert.True(mine.buttonSpeedUp.activeSelf && !mine.buttonAttackHim.activeSelf && mine.outlineSprite.activeSelf);
        Assert.True(enemy.buttonAttackHim.activeSelf && !enemy.buttonSpeedUp.activeSelf);
        // Tab 0 is the defender tab; when it is refused, the attack tab stays pressed.
        Run("AttackCityUI.DefencerTabOnClick 0");
        Assert.Equal("Only the owner family can see the defenders.", Dialog());
        Assert.True(ui.attackTab.Press);
        // Gate 5 is no gate, so it cannot be chosen from here.
        Run("AttackCityUI.CityGateOnClick 5");
        Assert.Equal("Only the gates can be attacked.", Dialog());
    }

    [Fact]
    public void ArrangeGivesTheNextPositionSavesCancelsAndAddsUnlockedTypes()
    {
        // The saved army has 2001 at battle position 1 and 2002 unplaced (position 0).
        AttackCityUI ui = Open(false, Declared, "GetAtkCityArmys", J("{'code':0,'troop':[{'sid':2001,'pos':1,'heros':[1]},{'sid':2002,'pos':0,'heros':[]}]}"));
        Run("AttackCityUI.CityGateOnClick 1", "AttackCityUI.ArmysPageArrangeTroopsButtonOnClick 0");
        Assert.Equal("Arrange troops: East gate", ui.armyPageTitleLabel.text);
        Assert.Equal(3, ui.preSendArmyList.GetComponentsInChildren<ArmyGroupItem>().Length);
        Assert.Equal("1", Group(2001).numLabel.text);
        // Selecting takes the next free position (2) and all 200 soldiers of that type; the save
        // sends them as position 2.
        Group(2003).SelectOnClick();
        Assert.Equal("2", Group(2003).numLabel.text);
        Assert.Equal("200", Group(2003).countLabel.text);
        Run("SaveDialog.SaveOnClick");
        JsonArray troops = Sent("SetAtkCityArmys")["troop"] as JsonArray;
        Assert.Equal("{\"sid\":2003,\"num\":200,\"pos\":2,\"heros\":[]}", troops[2].ToString());
        Group(2001).SelectOnClick();
        // Positions are not compacted: after 2001 is deselected, 2003 keeps 2 and 2002 gets 3, not
        // 1, and the unsaved change raises the save dialog.
        Group(2002).SelectOnClick();
        Assert.False(Group(2001).numLabel.gameObject.activeSelf);
        Assert.Equal("3", Group(2002).numLabel.text);
        Assert.True(UISystem.Instance.saveDialog.IsVisible);
        // Cancel returns to the last save: 2001 is back at 1, and 2002 leaves NewPkSoldiers and
        // loses its number.
        Run("SaveDialog.CancelOnClick");
        Assert.Equal("1", Group(2001).numLabel.text);
        Assert.False(GameSystem.NewPkSoldiers.ContainsKey((SoldierId)2002) || Group(2002).numLabel.gameObject.activeSelf);
        // Raising the city level to 3 unlocks soldier type 2004, which gets its own row.
        City.CityLevel = 3;
        Assert.NotNull(Group(2004));
    }

    // East gate, arrange (the saved army comes from GetAtkCityArmys), send: the confirm dialog shows.
    static void SendFromEastGate()
    {
        Run("AttackCityUI.CityGateOnClick 1", "AttackCityUI.ArmysPageArrangeTroopsButtonOnClick 0", "AttackCityUI.ArmysPageSendTroopsButtonOnClick 0");
    }

    const string Armys = "GetAtkCityArmys";
    /// <summary>
    /// A saved army of one troop: 2001 at position 1 with hero 1.
    /// </summary>
    const string OneTroop = "{'code':0,'troop':[{'sid':2001,'pos':1,'heros':[1]}]}";

    [Fact]
    public void SendTroopsSendsTheArmyAndMovesItIntoTheSiege()
    {
        AttackCityUI ui = Open(false, Declared, Armys, J(OneTroop), "ACSendTroop", J("{'code':0,'acTroop':[{'heros':[{'hid':1}]}],'userMarchToken':3}"));
        SendFromEastGate();
        Assert.Equal("Send these troops to the gate?", Dialog());
        Run("ConfirmDialog.YesOnClick");
        // The request carries useNum 0, since the first try spends no march tokens.
        Assert.Equal("{\"cityNo\":2,\"gateId\":1,\"isOurCity\":false,\"power\":10400,\"useNum\":0}", Sent("ACSendTroop").ToString());
        Assert.Equal("Your troops are on the march.", Dialog());
        // Success empties soldier 2001, puts hero 1 into the siege storage and takes the token
        // count from userMarchToken (3).
        Assert.Equal(0, GameSystem.Soldiers[(SoldierId)2001].PopulationCount);
        Assert.Equal(3, GameSystem.Props[PropId.MovingAccelerationProp].PropCount);
        Assert.Contains(GameSystem.Heros[(HeroId)1], GameSystem.MyAttackCityStorage.Heros);
        // Closing the result dialog closes the send region and asks for the gate list a second
        // time.
        Run("ConfirmDialog.YesOnClick");
        Assert.False(ui.sendArmyRegion.activeSelf);
        Assert.Equal(2, GameServer.Sent.Count(p => p.Key == "GetCityGatePreWarData"));
    }

    [Theory]
    [InlineData(5, "Use 2 march tokens to arrive in time?", 2, 2)]
    [InlineData(1, "You need 2 march tokens to arrive in time.", 1, 0)]
    public void A501AsksForMarchTokensAndResendsWithTheirCount(int tokens, string dialog, int sends, int lastUseNum)
    {
        // Code 501 says the march is 5400000 ms (1.5 h) too long; at 1 h per token (see the
        // speed-up test) that rounds up to 2 tokens.
        OpenWith(Login(Enemy, tokens), Summary(Declared), Armys, J(OneTroop), "ACSendTroop", J("{'code':501,'tNeedMore':5400000}"));
        SendFromEastGate();
        Run("ConfirmDialog.YesOnClick");
        Assert.Equal(dialog, Dialog());
        // With 5 tokens, the confirm resends with useNum 2; with only 1, the dialog just refuses,
        // and the single request stays with useNum 0.
        Run("ConfirmDialog.YesOnClick");
        Assert.Equal(sends, GameServer.Sent.Count(p => p.Key == "ACSendTroop"));
        Assert.Equal(lastUseNum, System.Convert.ToInt32(Sent("ACSendTroop")["useNum"]));
    }

    /// <summary>
    /// No declaration by the own family, or no troop with a position above 0, stops the send before
    /// any request.
    /// </summary>
    [Theory]
    [InlineData("", OneTroop, "Your family has not declared war on this city.")]
    [InlineData(Declared, "{'code':0,'troop':[{'sid':2001,'pos':0,'heros':[]}]}", "Choose the troops to send first.")]
    public void SendChecksTheDeclarationAndTheArmy(string declare, string troops, string dialog)
    {
        Open(false, declare, Armys, J(troops));
        SendFromEastGate();
        Assert.Equal(dialog, Dialog());
        Run("ConfirmDialog.YesOnClick");
        Assert.Null(Sent("ACSendTroop"));
    }

    /// <summary>
    /// Either two saved troops share position 1, or 2003's on-screen number is forced to 1 next to
    /// the saved 2001 at position 1.
    /// </summary>
    [Theory]
    [InlineData("{'sid':2001,'pos':1,'heros':[]},{'sid':2002,'pos':1,'heros':[]}", false)]
    [InlineData("{'sid':2001,'pos':1,'heros':[]}", true)]
    public void ClashingPositionsAreWipedBeforeSending(string troops, bool onScreen)
    {
        Open(false, Declared, Armys, J("{'code':0,'troop':[" + troops + "]}"));
        Run("AttackCityUI.CityGateOnClick 1", "AttackCityUI.ArmysPageArrangeTroopsButtonOnClick 0");
        if (onScreen)
        {
            Group(2003).NumLabel = "1";
        }
        Run("AttackCityUI.ArmysPageSendTroopsButtonOnClick 0", "ConfirmDialog.YesOnClick");
        Assert.Equal("Two troops share a battle position; arrange them again.", Dialog());
        Assert.Null(Sent("ACSendTroop"));
        // A clash clears the whole arrangement and the saved army's numbers, not only the troops
        // that clash.
        Assert.Empty(GameSystem.NewPkSoldiers);
        Assert.False(Group(2001).numLabel.gameObject.activeSelf);
    }

    [Fact]
    public void SpeedUpShowsTheExpectedArrivalAndSpendsTokens()
    {
        // Own troop arriving in 9000000 ms (2.5 h).
        AttackCityUI ui = Open(false, Declared, "GetCityGatePreWarData", Gate(Troop(1, 1001, 502, 6400, 9000000)));
        Run("AttackCityUI.CityGateOnClick 1", "AttackCityArmyItem#0.SpeedUpButtonOnClick");
        // The dialog starts at 1 token out of the 5 held; one token takes 1 h off, so the arrival
        // reads 01:29:xx.
        Assert.Equal("1/5", ui.speedUpDialog.countLabel.text);
        Assert.StartsWith("01:29:", ui.speedUpDialog.arriveTimeLabel.text);
        // Four tokens (4 h) cover the 2.5 h left, so the troop would arrive at once.
        Run("SpeedUpDialog.AddOnClick", "SpeedUpDialog.AddOnClick", "SpeedUpDialog.AddOnClick");
        Assert.Equal("Arrives at once", ui.speedUpDialog.arriveTimeLabel.text);
        Run("SpeedUpDialog.SubOnClick", "SpeedUpDialog.SubOnClick", "SpeedUpDialog.ConfirmOnClick");
        // Two tokens are sent under prop 1006; 5 - 2 leaves 3, the message reports 2 h, and the
        // gate list is asked for again.
        Assert.Equal("{\"troopId\":502,\"propID\":1006,\"useNum\":2}", Sent("UseMarchOrder").ToString());
        Assert.Equal(3, GameSystem.Props[PropId.MovingAccelerationProp].PropCount);
        Assert.Equal("The march is 2 h shorter.", Dialog());
        Assert.Equal(2, GameServer.Sent.Count(p => p.Key == "GetCityGatePreWarData"));
    }

    [Fact]
    public void AdjustMovesAnArrivedOwnDefenderToTheChosenGate()
    {
        // own: the family owns city 2, so the own troop is a defender that has already arrived.
        Open(true, "", "GetCityGatePreWarData", Gate(Troop(1, 1001, 501, 12800, -1000)));
        Run("AttackCityUI.CityGateOnClick 1");
        // On the own city, the gate list is asked for the defender side, and the defender total is
        // shown.
        Assert.True(System.Convert.ToBoolean(Sent("GetCityGatePreWarData")["defence"]));
        Assert.Equal("12800", UI.totalDefenceFightForceLabel.text);
        Run("AttackCityArmyItem#0.AdjustPosOnClick");
        SaveDialog5Btn d = UISystem.Instance.saveDialog5Btn;
        // The gate choice opens with button 5 pressed; button 1 is the north gate and maps to gate
        // id 4.
        Assert.True(d.IsVisible && d.button5.Press && !d.button1.Press);
        Assert.Equal("North gate", d.button1.GetComponent<UILabel>().text);
        Run("SaveDialog5Btn.ButtonOnClick 1");
        Assert.Equal("{\"troopId\":501,\"gateId\":4}", Sent("ACTroopTransfer").ToString());
        Assert.False(d.IsVisible);
        // A transfer asks again for both the gate list and the city summary.
        Assert.Equal(2, GameServer.Sent.Count(p => p.Key == "GetCityGatePreWarData"));
        Assert.Equal(2, GameServer.Sent.Count(p => p.Key == "GetCitySummery"));
    }

    [Fact]
    public void HeadIconShowsTheTroopDetailWithOneRowPerSoldierSlot()
    {
        // Slot 1 has 400 soldiers; slots 2 and 3 have none, but slot 3 has a hero.
        AttackCityUI ui = Open(false, Declared, "GetCityGatePreWarData", Gate(Troop(1, 3005, 503, 9100, -1000)), "ACGetTroopDetail",
            J("{'code':0,'troop':[{'sid':2001,'num':400,'lv':2,'pos':1,'heros':[{'hid':1},{'hid':0}]},{'sid':2002,'num':0,'lv':1,'pos':2,'heros':[]},{'sid':2003,'num':0,'lv':1,'pos':3,'heros':[{'hid':2}]}]}"));
        // The 0.2 s wait comes before the rows are read, so the detail page is filled.
        Run("AttackCityUI.CityGateOnClick 1", "AttackCityArmyItem#0.HeadIconOnClick", "wait 0.2");
        Assert.Equal(503, System.Convert.ToInt32(Sent("ACGetTroopDetail")["troopId"]));
        Assert.True(ui.troopDetailPage.activeSelf);
        Assert.Equal("P3005", ui.ownerNameLabel.text);
        Assert.Equal("Blue Hawks", ui.familyLabel.text);
        Assert.Equal("9100", ui.fightingForceLabel.text);
        string rows = EngineHost.Show("AttackCityUI").Split("detailArmysTable")[1].Split("ownerIconItem")[0];
        // Rows are named by position: slot 2 has no soldiers and no hero, so it gets no row, while
        // slot 3 keeps one for its hero.
        Assert.Equal("\n    001\n      nameLabel \"Infantry\"\n      countLabel \"400\"\n      iconSprite sprite:soldier_2001\n      subItemTable\n        1.HeroDetailItemList\n          nameLabel \"Guan Yu\"\n", rows.Substring(0, rows.IndexOf("          countLabel")).Replace("\r", ""));
        Assert.Contains("003", rows);
        Assert.DoesNotContain("002", rows);
    }

    [Theory]
    [InlineData(5, 1, true, false, true, false)]
    [InlineData(5, 2, false, true, true, false)]
    [InlineData(2, 1, false, false, false, true)]
    [InlineData(3, 1, false, false, false, false)]
    public void PhaseSetterSetsResultMarkersRankAndDeclareButton(int phase, int warResult, bool atkWin, bool defWin, bool rank, bool declare)
    {
        AttackCityUI ui = OpenWith(Login(Enemy, 5), Summary("", "'1':3", warResult));
        // The family has declared war on city 3, not on this city 2.
        Player.Family.DeclareWarCityId = 3;
        ui.AttackCityState = (AttackCityState)phase;
        // In phase 5, warResult 1 shows the attack win and 2 the defence win, with the rank
        // button; the declare button shows only in phase 2.
        Assert.Equal(new[] { atkWin, defWin, rank, declare }, new[] { ui.resultAttackWin.activeSelf, ui.resultDefenceWin.activeSelf, ui.buttonRank.activeSelf, ui.buttonDeclareWar.activeSelf });
        Assert.Equal(TextManager.GetText("ac_state_" + phase), UISystem.Instance.worldMapUI.acStateLabel.text);
    }

    /// <summary>
    /// 61000 ms is 1.02 min, shown as 2 min; 3000 ms is shown as 1 min; an ended protection shows
    /// the attack button instead.
    /// </summary>
    [Theory]
    [InlineData(61000, "Protected for 2 min")]
    [InlineData(3000, "Protected for 1 min")]
    [InlineData(-1000, null)]
    public void ProtectionShowsMinutesRoundedUpThenTheAttackButton(long protect, string text)
    {
        Open(false, Declared, "GetCityGatePreWarData", Gate(Troop(1, 3005, 503, 9100, -1000, protect)));
        Run("AttackCityUI.CityGateOnClick 1");
        AttackCityArmyItem card = Card(503);
        Assert.Equal(text, card.protectedLabel.gameObject.activeSelf ? card.protectedLabel.text : null);
        Assert.Equal(text == null, card.buttonAttackHim.activeSelf);
    }

    [Fact]
    public void ArrivalCountsDownThenShowsTheBattleOrder()
    {
        // The own troop arrives 3 s after T0; the list shows 00:00:02 because time has passed
        // since then.
        Open(false, Declared, "GetCityGatePreWarData", Gate(Troop(2, 1001, 502, 6400, 3000)));
        Run("AttackCityUI.CityGateOnClick 1");
        AttackCityArmyItem card = Card(502);
        Assert.Equal("Arrives in 00:00:02", card.arriveTimeLabel.text);
        Run("wait 1");
        Assert.Equal("Arrives in 00:00:01", card.arriveTimeLabel.text);
        Run("wait 2");
        // Once it has arrived, the label switches to the troop's place in the battle order (boshu
        // 2).
        Assert.Equal("Battle order 2", card.arriveTimeLabel.text);
        Assert.True(card.CheckArrived());
    }

    static string At(GameObject flag)
    {
        Vector3 p = flag.transform.localPosition;
        // Invariant culture keeps the decimal point fixed whatever the machine's locale.
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##},{1:0.##}", p.x, p.y);
    }

    [Theory]
    [InlineData(2, "51,40 -5000,0 35.25,-15 -35.25,-15 -66.75,65 -82.5,90")]
    [InlineData(5, "-5000,0 -5000,0 -5000,0 -5000,0 -5000,0 -5000,0")]
    public void FlagsFillStaggeredRowsPerGateExceptInTheResult(int phase, string places)
    {
        // East has 13 flags, south and west 1 each, and north 33.
        AttackCityUI ui = OpenWith(Login(Enemy, 5), Summary("", "'1':13,'2':1,'3':1,'4':33"), "GetAttackCityState", J("{'code':0,'phase':" + phase + "}"));
        // East flag 13 (index 12) is in place, and index 13 is parked at -5000; the south and west
        // first flags mirror each other at ±35.25. In phase 5 every flag is parked.
        Assert.Equal(places, string.Join(" ", new[] { ui.eastFlags[12], ui.eastFlags[13], ui.southFlags[0], ui.westFlags[0], ui.northFlags[23], ui.northFlags[32] }.Select(At)));
    }
}
