/*
 * Drives the faction battle team page, tactics bag, battle logs and troop detail page through
 * EngineHost commands, with server replies scripted per route by TestScene.Start. The helpers
 * build those JSON replies and read back what the UI rendered and what it sent. Open must come
 * first in each test: it resets the static Player.WorldOrStateFactionBattle mode to 0, starts the
 * scene and builds FactionBattleUI. Where a route's reply is a JSON array, the assertions expect
 * successive requests on that route to receive its elements in order. GameServer.Sent records
 * every request by route, so counting entries shows which clicks were ignored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FactionBattleTests
{
    /// <summary>
    /// Two troop slots; the second has num 0 and no heroes, and its hero list holds hid 0. The
    /// detail test expects only one active slot row and a single hero name from this data.
    /// </summary>
    const string Troop = "[{\"sid\":2001,\"num\":400,\"lv\":2,\"pos\":1,\"heros\":[{\"hid\":1},{\"hid\":0}]},{\"sid\":2002,\"num\":0,\"lv\":1,\"pos\":2,\"heros\":[]}]";

    // The faction battle as the host opens it: the scene root, then `new FactionBattleUI`.
    static FactionBattleTeamApplyPage Open(params string[] replies)
    {
        // Reset before the scene starts because ChatButtonAndUidByMode changes this static mode,
        // and the assertions expect "worldOrState":0 in requests.
        Player.WorldOrStateFactionBattle = 0;
        TestScene.Start(replies);
        Run("new FactionBattleUI");
        return EngineHost.Find<FactionBattleTeamApplyPage>();
    }

    static void Run(params string[] commands)
    {
        foreach (string c in commands) { EngineHost.Execute(c); }
    }

    static string Info(int phase, int type)
    {
        // The single map cell sits at the site position (2,3), so strongholdType is the type of
        // the team's own site. Member B is dead with revive set, and C comes from server 2.
        return "{\"code\":0,\"phase\":" + phase + ",\"sitePosX\":2,\"sitePosY\":3,\"map\":[{\"x\":2,\"y\":3,\"strongholdType\":" + type + "}],\"members\":["
            + "{\"uid\":\"1\",\"serverid\":1,\"nick\":\"A\",\"power\":100,\"icon\":20001,\"alive\":true,\"revive\":false},"
            + "{\"uid\":\"2\",\"serverid\":1,\"nick\":\"B\",\"power\":200,\"icon\":20002,\"alive\":false,\"revive\":true},"
            + "{\"uid\":\"3\",\"serverid\":2,\"nick\":\"C\",\"power\":300,\"icon\":20003,\"alive\":true,\"revive\":false}]}";
    }

    static string Applies(int pageSize, int size, string nicks)
    {
        // Adds one entry per non-empty comma-separated nick with uid "u"+nick. An empty nicks
        // string splits to one empty part, which the filter drops, giving an empty data array.
        return "{\"code\":0,\"pageSize\":" + pageSize + ",\"applySize\":" + size + ",\"data\":["
            + string.Join(",", nicks.Split(',').Where(n => n.Length > 0).Select(n => "{\"uid\":\"u" + n + "\",\"icon\":20002,\"serverid\":1,\"nick\":\"" + n + "\",\"power\":80}")) + "]}";
    }

    static string Logs(int pageSize, int size, params string[] entries)
    {
        return "{\"code\":0,\"pageSize\":" + pageSize + ",\"logSize\":" + size + ",\"logList\":[" + string.Join(",", entries) + "]}";
    }

    static string Log(string nick1, string nick2, int winner, string more = "")
    {
        // more is spliced in before the closing brace, for example ",\"atkSide\":2" adds an extra
        // field.
        return "{\"logID\":1,\"serverid1\":1,\"serverid2\":2,\"nick1\":\"" + nick1 + "\",\"nick2\":\"" + nick2 + "\",\"winner\":" + winner + more + "}";
    }

    static FactionBattleTeamApplyItem[] Rows(FactionBattleTeamApplyPage page)
    {
        // Without includeInactive, Unity skips inactive components, so rows that were hidden or
        // recycled are not counted.
        return page.teamList.GetComponentsInChildren<FactionBattleTeamApplyItem>();
    }

    static string Names(FactionBattleTeamApplyPage page)
    {
        return string.Join(",", Rows(page).Select(r => r.playerName));
    }

    static List<string> Sent(string route)
    {
        // Keeps send order, so Last() is the latest request on that route.
        return GameServer.Sent.Where(s => s.Key == route).Select(s => s.Value.ToString()).ToList();
    }

    static FactionBattleTrickItem[] Slots(FactionBattleTeamApplyPage page)
    {
        return page.fbTrickSummaryGrid.GetComponentsInChildren<FactionBattleTrickItem>();
    }

    [Fact]
    public void TeamAppliesPageAndAgreeRemovesTheRow()
    {
        // The two list replies serve page 0 and then page 1. Each holds 2 of the 4 applies, so the
        // counter shows ceil(4/2) = 2 pages.
        FactionBattleTeamApplyPage page = Open("FactionTeamApplyList", "[" + Applies(2, 4, "Ma,Pang") + "," + Applies(2, 4, "Wei,Xu") + "]",
            "FactionTeamAgreeApply", "{\"code\":0}");
        Run("FactionBattleTeamApplyPage.ShowTeamApply");
        Assert.Equal("1/2", page.countLabel.text);
        Assert.Equal("Ma,Pang", Names(page));
        // The name label is the server id, "S", then the nick.
        Assert.Equal("1S Ma", Rows(page)[0].playerNameLabel.text);

        Run("FactionBattleTeamApplyItem#0.AgreeOnClick");
        Assert.Equal("{\"uid\":\"uMa\",\"worldOrState\":0}", Sent("FactionTeamAgreeApply").Single());
        Assert.Equal("Pang", Names(page));
        // Show renders the UI tree as text, so the agreed row's label must be gone from every
        // visible part.
        Assert.DoesNotContain("\"1S Ma\"", EngineHost.Show("FactionBattleUI"));

        // The agreed row was recycled once: the next page shows both of its applies.
        Run("FactionBattleTeamApplyPage.ButtonNextOnClick");
        // Pages are zero-based: the second page is requested as page 1.
        Assert.Equal("{\"page\":1,\"worldOrState\":0}", Sent("FactionTeamApplyList").Last());
        Assert.Equal("Wei,Xu", Names(page));
        Assert.Equal("2/2", page.countLabel.text);
        // Counting inactive rows as well still gives 2: the hidden agreed row was reused rather
        // than a new one created.
        Assert.Equal(2, page.GetComponentsInChildren<FactionBattleTeamApplyItem>(true).Length);
    }

    [Theory]
    [InlineData(0, 10, "0/0", false)]
    [InlineData(10, 10, "1/1", false)]
    [InlineData(11, 10, "1/2", true)]
    public void ApplyCounterAndNextBound(int size, int pageSize, string counter, bool next)
    {
        // The cases give ceil(size/pageSize) pages: 0 applies show 0/0, 10 of 10 show 1/1, and 11
        // of 10 show 1/2. Previous on the first page must not send a request.
        FactionBattleTeamApplyPage page = Open("FactionTeamApplyList", Applies(pageSize, size, size > 0 ? "Ma" : ""));
        Run("FactionBattleTeamApplyPage.ShowTeamApply", "FactionBattleTeamApplyPage.ButtonPreviousOnClick");
        Assert.Equal(counter, page.countLabel.text);
        Run("FactionBattleTeamApplyPage.ButtonNextOnClick");
        // One request comes from ShowTeamApply. Next adds a second only when a further page
        // exists.
        Assert.Equal(next ? 2 : 1, Sent("FactionTeamApplyList").Count);
    }

    [Theory]
    [InlineData(1, 3, true)]
    [InlineData(2, 1, false)]
    public void MyTeamRowsShowTheirOwnMember(int phase, int strongholdType, bool shown)
    {
        // Phase 1 with strongholdType 3 shows power and revive state. Phase 2 with type 1 hides
        // them.
        FactionBattleTeamApplyPage page = Open("GetFactionBattleInfo", Info(phase, strongholdType));
        Run("FactionBattleTeamApplyPage.ShowMyTeam");
        FactionBattleTeamApplyItem[] rows = Rows(page);
        Assert.Equal("My team", page.titleLabel.text);
        Assert.Equal(new[] { "1S A", "1S B", "2S C" }, rows.Select(r => r.playerNameLabel.text));
        // Only B, dead with revive set, gets the revived sprite. A null spriteName is compared as
        // "".
        Assert.Equal(new[] { "", "fb_revived", "" }, rows.Select(r => r.buttonRevive.GetComponent<UISprite>().spriteName ?? ""));
        // The head mask marks the dead member only.
        Assert.Equal(new[] { false, true, false }, rows.Select(r => r.headMask.activeSelf));
        Assert.All(rows, r => Assert.Equal(shown, r.buttonRevive.activeSelf));
        Assert.All(rows, r => Assert.Equal(shown, r.powerLabel.gameObject.activeSelf));
        // The hidden case shows "???" instead of the power.
        Assert.Equal(shown ? "Force: 300" : "???", rows[2].powerLabel.text);
        Assert.All(rows, r => Assert.False(r.buttonAgree.activeSelf));
        Run("FactionBattleTeamApplyPage.ShowTeamApply");
        // Switching to the apply list must clear the revive sprites left from the team view.
        Assert.DoesNotContain("fb_revived", EngineHost.Show("FactionBattleUI"));
    }

    [Fact]
    public void TrickBagCountsConfirmAndReopen()
    {
        // ShowMyTrick is opened three times and takes one reply each. Bagsize sets the slot count
        // (3, 2, 1), and props absent from bagdata show 0.
        FactionBattleTeamApplyPage page = Open("GetFactionBattleTrickBagData", "[{\"code\":0,\"msg\":\"\",\"bagdata\":[{\"propid\":3001,\"num\":2},{\"propid\":3003,\"num\":1}],\"bagsize\":3,\"inspireTotal\":15},"
            + "{\"code\":0,\"msg\":\"\",\"bagdata\":[],\"bagsize\":2,\"inspireTotal\":0},{\"code\":0,\"msg\":\"\",\"bagdata\":[{\"propid\":3001,\"num\":5}],\"bagsize\":1,\"inspireTotal\":0}]",
            "FactionBattleTrickBagAdd", "{\"code\":0,\"msg\":\"\"}");
        Run("FactionBattleTeamApplyPage.ShowMyTeam", "FactionBattleTeamApplyPage.ShowMyTrick");
        FactionBattleTrickItem[] slots = Slots(page);
        // Slots hold props 3001 to 3003 in place order, so 3002, missing from bagdata, shows "0".
        Assert.Equal(new[] { 3001, 3002, 3003 }, slots.Select(s => s.TrickPropId));
        Assert.Equal(new[] { "Fire attack", "Ambush", "War drums" }, slots.Select(s => s.trickNameLabel.text));
        Assert.Equal(new[] { "2", "0", "1" }, slots.Select(s => s.trickNumberLabel.text));
        // The bag's inspireTotal is shown on every team row.
        Assert.All(Rows(page), r => Assert.Equal("15", r.trickInspireTotalLabel.text));

        // Adding puts a pending +1 in the temp label and asks for confirmation before anything is
        // sent.
        slots[1].AddOnClick();
        Assert.Equal("+1", slots[1].trickTempNumberLabel.text);
        Assert.Equal("Put these tactics into the bag?", EngineHost.Find<ConfirmDialog>().textLabel.text);
        Run("ConfirmDialog.YesOnClick");
        Assert.Equal("{\"propid\":3002,\"num\":1,\"worldOrState\":0}", Sent("FactionBattleTrickBagAdd").Single());
        // Confirming sends one unit of that prop, adds it to the count and clears the pending
        // label.
        Assert.Equal("1", slots[1].trickNumberLabel.text);
        Assert.Equal("", slots[1].trickTempNumberLabel.text);

        slots[0].AddOnClick();
        // Declining clears the pending label and sends nothing, so only the first add was sent.
        Run("ConfirmDialog.NoOnClick");
        Assert.Equal("", slots[0].trickTempNumberLabel.text);
        Assert.Single(Sent("FactionBattleTrickBagAdd"));

        // Closed and reopened with other sizes: an empty bagdata zeroes every slot, and a reused slot
        // is the prop of its place.
        Run("FactionBattleTeamApplyPage.ButtonCloseOnClick", "FactionBattleTeamApplyPage.ShowMyTeam", "FactionBattleTeamApplyPage.ShowMyTrick");
        // Bagsize 2 with empty bagdata gives two slots, both at 0, even though a slot held 1
        // before.
        Assert.Equal(new[] { "0", "0" }, Slots(page).Select(s => s.trickNumberLabel.text));
        Run("FactionBattleTeamApplyPage.ButtonCloseOnClick", "FactionBattleTeamApplyPage.ShowMyTeam", "FactionBattleTeamApplyPage.ShowMyTrick");
        FactionBattleTrickItem slot = Slots(page).Single();
        // A slot reused at place 0 takes that place's prop, 3001, with the new count 5.
        Assert.Equal("Fire attack 5", slot.trickNameLabel.text + " " + slot.trickNumberLabel.text);
        slot.AddOnClick();
        Run("ConfirmDialog.YesOnClick");
        Assert.Equal("{\"propid\":3001,\"num\":1,\"worldOrState\":0}", Sent("FactionBattleTrickBagAdd").Last());
    }

    [Fact]
    public void MyPKLogsPageWithinBounds()
    {
        // The three replies serve page 0, page 1 and page 0 again. A logSize of 3 with pageSize 2
        // gives 2 pages.
        FactionBattleTeamApplyPage page = Open("FactionMyTroopPkLogList", "[" + Logs(2, 3, Log("Liu Bei", "Cao Ren", 1, ",\"atkSide\":2"), Log("Liu Bei", "Sun Ce", 2)) + ","
            + Logs(2, 3, Log("Pang De", "Liu Bei", 2)) + "," + Logs(2, 3, Log("Liu Bei", "Cao Ren", 1), Log("Liu Bei", "Sun Ce", 2)) + "]");
        Run("FactionBattleTeamApplyPage.ShowMyPKLogs");
        AttackCityProgressItem[] rows = page.myTroopPKLogList.GetComponentsInChildren<AttackCityProgressItem>();
        Assert.Equal("My battle logs", page.titleLabel.text);
        Assert.Equal("1/2", page.countLabel.text);
        Assert.Equal(new[] { "1S Liu Bei 2S Cao Ren", "1S Liu Bei 2S Sun Ce" }, rows.Select(r => r.attackerNameLabel.text + " " + r.defencerNameLabel.text));
        // Winner 1 shows the attacker-win mark; winner 2 does not.
        Assert.Equal(new[] { true, false }, rows.Select(r => r.attackerWin.activeSelf));
        // A log without atkSide reads as 0.
        Assert.Equal(new[] { 2, 0 }, FactionBattlePKLog.MyTroopPKLogDatas.Select(d => d.atkSide));

        // The second Next on the last page is ignored, so the counter stays 2/2.
        Run("FactionBattleTeamApplyPage.ButtonNextOnClick", "FactionBattleTeamApplyPage.ButtonNextOnClick");
        Assert.Equal("2/2", page.countLabel.text);
        Assert.Equal("1S Pang De", page.myTroopPKLogList.GetComponentsInChildren<AttackCityProgressItem>().Single().attackerNameLabel.text);
        Run("FactionBattleTeamApplyPage.ButtonPreviousOnClick", "FactionBattleTeamApplyPage.ButtonPreviousOnClick");
        // Only pages 0, 1 and 0 were requested: one Next and one Previous at the bounds sent
        // nothing.
        Assert.Equal(new[] { 0, 1, 0 }, Sent("FactionMyTroopPkLogList").Select(s => s.Contains("\"page\":1") ? 1 : 0));
        Assert.Equal("1/2", page.countLabel.text);
    }

    // A failed page reply shows an empty page "0/0"; the logs read before are kept.
    [Theory]
    [InlineData("ShowTeamApply", "FactionTeamApplyList")]
    [InlineData("ShowMyPKLogs", "FactionMyTroopPkLogList")]
    public void FailedPageReplyEmptiesThePage(string show, string route)
    {
        string ok = route == "FactionTeamApplyList" ? Applies(1, 2, "Ma") : Logs(1, 2, Log("Liu Bei", "Cao Ren", 1));
        // The second reply fails with a nonzero code.
        FactionBattleTeamApplyPage page = Open(route, "[" + ok + ",{\"code\":3}]");
        Run("FactionBattleTeamApplyPage." + show, "FactionBattleTeamApplyPage.ButtonNextOnClick");
        Assert.Equal("0/0", page.countLabel.text);
        Assert.Empty(Rows(page));
        Assert.Empty(page.myTroopPKLogList.GetComponentsInChildren<AttackCityProgressItem>());
        if (route == "FactionMyTroopPkLogList")
        {
            // The failed reply leaves the stored log data from the previous page in place.
            Assert.Equal("Cao Ren", FactionBattlePKLog.MyTroopPKLogDatas.Single().nick2);
        }
    }

    [Theory]
    [InlineData(1, "15000")]
    [InlineData(2, "8400")]
    public void TroopDetailShowsTheTroopAndChatsToItsOwner(int phase, string force)
    {
        // The GetPlayerInfo reply is consumed by the chat button later in the test.
        Open("GetFactionBattleInfo", Info(phase, 3), "GetPlayerInfo", "{\"code\":0,\"uid\":2007,\"nick\":\"Cao Ren\",\"icon\":20003,\"vip\":3,\"serverid\":2}");
        // The shown force depends on the phase: phase 1 shows the 15000 passed here, and phase 2
        // shows 8400.
        Run("FactionBattleTroopDetailPage.Show 2007 2 " + Troop + " \"Cao Ren\" 20003 15000 true");
        FactionBattleTroopDetailPage detail = EngineHost.Find<FactionBattleTroopDetailPage>();
        Assert.Equal("Cao Ren 2S " + force, detail.ownerNameLabel.text + " " + detail.familyLabel.text + " " + detail.fightingForceLabel.text);
        Assert.Equal("head_icon_20003", detail.ownerIconItem.headSprite.spriteName);
        ArmySimpleInfoItem slot = detail.detailArmysTable.GetComponentsInChildren<ArmySimpleInfoItem>().First();
        Assert.Equal("001 Infantry 400", slot.name + " " + slot.nameLabel.text + " " + slot.countLabel.text);
        Assert.Equal(new[] { "Guan Yu" }, slot.subItemTable.GetComponentsInChildren<ArmySimpleInfoItem>().Select(h => h.nameLabel.text));
        // Only one slot row is active: the slot with num 0 is hidden.
        Assert.Single(detail.detailArmysTable.transform.Cast<Transform>(), t => t.gameObject.activeSelf);

        Run("FactionBattleTroopDetailPage.ButtonChatOnClick");
        WorldChatUI chat = UISystem.Instance.worldChatUI;
        Assert.True(chat.IsVisible);
        Assert.Equal("2S Cao Ren", chat.chatTargetLabel.text);
        Assert.Equal(ChatType.personal, chat.chatData.chatType);
        Assert.Equal(2007, chat.chatData.receivePlayerId);
        Assert.Equal(1001, chat.chatData.uid);
    }

    [Theory]
    [InlineData(0, "2007", true, "{\"uid\":2007,\"serverid\":2}")]
    [InlineData(1, "s2_2007", false, "{\"uid\":2007,\"serverid\":2}")]
    [InlineData(1, "2007", false, null)]
    public void ChatButtonAndUidByMode(int mode, string uid, bool button, string sent)
    {
        // No replies are scripted. The mode is set after Open, because Open resets it to 0.
        Open();
        Player.WorldOrStateFactionBattle = mode;
        // Mode 0 shows the chat button and asks for the player's info. In mode 1 the button is
        // hidden; clicking still sends a request for the "s2_2007" form, split into uid 2007 and
        // server 2, but sends none for a plain uid.
        Run("FactionBattleTroopDetailPage.Show " + uid + " 2 [] Cao 20003 1 true", "FactionBattleTroopDetailPage.ButtonChatOnClick");
        // Restored before the assertions, so a failing assert cannot leave the static mode
        // changed.
        Player.WorldOrStateFactionBattle = 0;
        Assert.Equal(button, EngineHost.Find<FactionBattleTroopDetailPage>().chatButton.activeSelf);
        Assert.Equal(sent, Sent("GetPlayerInfo").SingleOrDefault());
    }

    [Fact]
    public void HelpAndCloseButtons()
    {
        FactionBattleTeamApplyPage page = Open();
        Run("FactionBattleTeamApplyPage.ShowMyTeam", "FactionBattleTeamApplyPage.ShowMyTrick", "FactionBattleTeamApplyPage.TrickHelpOnClick");
        ConfirmDialog dialog = EngineHost.Find<ConfirmDialog>();
        Assert.Equal("Tactics bag: Tactics in the bag are used by your team in battle.", dialog.titleLabel.text + ": " + dialog.textLabel.text);
        Run("ConfirmDialog.YesOnClick");

        FactionBattleTrickItem slot = Slots(page)[0];
        slot.AddOnClick();
        Run("FactionBattleTeamApplyPage.ButtonCloseOnClick");
        // Closing the page drops a pending add that was never confirmed.
        Assert.Equal(0, slot.TrickTempNumber);
        Assert.False(page.gameObject.activeSelf);

        Run("FactionBattleTroopDetailPage.Show 2007 2 [] Cao 20003 1 true", "FactionBattleTroopDetailPage.ButtonCloseOnClick");
        Assert.False(EngineHost.Find<FactionBattleTroopDetailPage>().gameObject.activeSelf);
        // After both pages close, the rendered tree is only the empty root.
        Assert.Equal("FactionBattleUI", EngineHost.Show("FactionBattleUI").Trim());
    }
}
