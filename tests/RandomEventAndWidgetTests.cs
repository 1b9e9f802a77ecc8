/*
 * Tests for the random-event slot machine, the event card, the arrow indicator and the conditional
 * equipment producer, each run in a fresh engine built by TestScene.Start with the login replies.
 * Widgets are created by EngineHost.Execute commands and fetched with EngineHost.Find.
 * EngineHost.Wait advances game time, so timing checks bracket an event between two waits: one
 * wait short of it, then one just past it. Scene state is read back either through component
 * fields or through the text of EngineHost.Show. AudioSource.played records sound names, which the
 * tests count or join to check which cues played.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RandomEventAndWidgetTests
{
    // The slot machine as the host starts it (login at city level 2, unless given), then Init.
    static RandomEventTigerMachine Machine(params string[] replies)
    {
        TestScene.Start(replies);
        EngineHost.Execute("new RandomEventTigerMachine slotScrollViews=3 slotGrids=3");
        RandomEventTigerMachine m = EngineHost.Find<RandomEventTigerMachine>();
        m.Init();
        return m;
    }

    static string[] Rows(RandomEventTigerMachine m, int reel)
    {
        // Sorting child names ordinally makes "00.node" row 0 and "03.node" row 3, so array index
        // and row number agree. At level 2, row 3 is tiger_machine_node_hero.
        return m.slotGrids[reel].transform.Cast<Transform>().OrderBy(t => t.name, StringComparer.Ordinal)
            .Select(t => t.GetComponent<RandomEventTigerMachineNode>().NodeSpriteName).ToArray();
    }

    // The row in the reel's view: the clip offset stands at minus that row's height.
    static string Stopped(RandomEventTigerMachine m, int reel)
    {
        string[] rows = Rows(m, reel);
        // Each row is taken as 100 units tall. For example, a clipOffset.y of -300 gives r = -3,
        // which selects row 3.
        int r = Mathf.RoundToInt(m.slotScrollViews[reel].panel.clipOffset.y / 100f);
        // The double modulo keeps the index in range when the offset is positive. With 8 rows, r =
        // 2 gives -2 % 8 = -2, then (-2 + 8) % 8 = 6.
        return rows[((-r % rows.Length) + rows.Length) % rows.Length];
    }

    [Fact]
    public void SlotMachineSpinsStopsLeftToRightOnTheResultsThenPulsesAndCloses()
    {
        RandomEventTigerMachine m = Machine();
        int rollEnds = 0, closes = 0;
        m.Event_RollEnd += () => rollEnds++;
        m.Event_Close += () => closes++;
        m.StartRoll(new[] { ResourceId.Gold, ResourceId.Civilian, ResourceId.KillRobber }, 1f);
        // After 2.6 s, only the first two reels must have stopped. There is one sfx_tiger_machine
        // per stopped reel, hence a count of 2.
        EngineHost.Wait(2.6f);
        Assert.Equal(new[] { "resource_5", "tiger_machine_node_hero" }, new[] { Stopped(m, 0), Stopped(m, 1) });
        Assert.Equal(2, AudioSource.played.Count(s => s == "sfx_tiger_machine"));
        // The third reel and Event_RollEnd land between 3.4 s and 3.7 s. The two waits bracket
        // that moment.
        EngineHost.Wait(0.8f);
        Assert.Equal(0, rollEnds);
        EngineHost.Wait(0.3f);
        Assert.Equal(1, rollEnds);
        Assert.Equal("resource_905", Stopped(m, 2));
        // The rows include row 05, sprite resource_903, at the asserted indentation, showing that
        // the reel still holds that row after the spin.
        Assert.Contains("05.node\n      nodeSprite sprite:resource_903", EngineHost.Show("RandomEventTigerMachine").Replace("\r", ""));

        m.PlayBigPrizeVFX1();
        m.PlayBigPrizeVFX2();
        EngineHost.Wait(0.1f);
        Assert.True(m.starVFX.activeSelf);
        // Row "03.node" on reel 1 is the Civilian hero icon the reel stopped on. A scale above
        // 1.05 shows that the prize pulse is running on it.
        Transform civilian = m.slotGrids[1].transform.Find("03.node");
        Assert.True(civilian.localScale.x > 1.05f);
        // Event_Close fires between 0.9 s and 1.1 s after the call. Closing also deactivates the
        // machine and the star effect.
        m.HideAfterDelay(1f);
        EngineHost.Wait(0.9f);
        Assert.Equal(0, closes);
        EngineHost.Wait(0.2f);
        Assert.Equal(1, closes);
        Assert.False(m.gameObject.activeSelf);
        Assert.False(m.starVFX.activeSelf);
    }

    // Fast mode: each reel stops after 0.3 of the run time plus half a second per reel before it;
    // the ease-out stop passes 4 rows, so a result near the end wraps to the top (KillRobber, 7).
    // The machine is set up twice, as a reused one is, and its reels still hold each row once.
    [Fact]
    public void FastModeShortensTheSpinAndEachReelLandsOnItsRow()
    {
        RandomEventTigerMachine m = Machine();
        // A second Init must not duplicate rows: at level 2 there are still 8 children, one per
        // unlocked row.
        m.Init();
        Assert.Equal(8, Rows(m, 2).Length);
        int rollEnds = 0;
        m.Event_RollEnd += () => rollEnds++;
        m.SetFastRollMode(true);
        m.StartRoll(new[] { ResourceId.KillRobber, ResourceId.Food, ResourceId.Robber }, 1f);
        // With fast mode on, Event_RollEnd lands between 1.7 s and 1.9 s, well before the 3.4 s of
        // the normal spin above.
        EngineHost.Wait(1.7f);
        Assert.Equal(0, rollEnds);
        EngineHost.Wait(0.2f);
        Assert.Equal(1, rollEnds);
        Assert.Equal(new[] { "resource_905", "resource_1", "resource_902" }, new[] { Stopped(m, 0), Stopped(m, 1), Stopped(m, 2) });
    }

    // Built at city level 2, then the level changes: resources unlocked with a pickup weight, and
    // Civilian with the hero icon, then the events unlocked at that level.
    [Theory]
    [InlineData(1, "resource_1,resource_2,resource_5,tiger_machine_node_hero,resource_902,resource_903")]
    [InlineData(2, "resource_1,resource_2,resource_5,tiger_machine_node_hero,resource_902,resource_903,resource_904,resource_905")]
    [InlineData(3, "resource_1,resource_2,resource_4,resource_5,tiger_machine_node_hero,resource_902,resource_903,resource_904,resource_905,resource_906")]
    [InlineData(4, "resource_1,resource_2,resource_4,resource_5,tiger_machine_node_hero,resource_902,resource_903,resource_904,resource_905,resource_906,resource_907")]
    public void ReelsHoldTheRowsUnlockedAtTheCityLevelAndRebuildOnChange(int level, string rows)
    {
        RandomEventTigerMachine m = Machine();
        // Setting the level after Init must rebuild every reel. Level 1 drops to 6 rows, and
        // levels 3 and 4 add resource_4, resource_906 and resource_907.
        City.CityLevel = level;
        for (int reel = 0; reel < 3; reel++)
        {
            Assert.Equal(rows, string.Join(",", Rows(m, reel)));
        }
        m.StartRoll(new[] { ResourceId.Robber, ResourceId.Hammer, ResourceId.Civilian }, 1f);
        // 3.7 s covers a full normal-speed spin of all three reels, as measured in the first test.
        EngineHost.Wait(3.7f);
        Assert.Equal(new[] { "resource_902", "resource_903", "tiger_machine_node_hero" }, new[] { Stopped(m, 0), Stopped(m, 1), Stopped(m, 2) });
    }

    // The card, with its icon inside a frame as the scene holds it (the card itself scales as it shows).
    static RandomEventItem Card()
    {
        TestScene.Start();
        EngineHost.Execute("new RandomEventItem");
        RandomEventItem card = EngineHost.Find<RandomEventItem>();
        GameObject frame = new GameObject("frame");
        // Nesting the icon in "frame" gives the switch a parent to scale. The tests read that
        // parent's localScale: 2 for an icon, 1 for the nothing icon.
        frame.transform.parent = card.transform;
        card.resourceSprite.transform.parent = frame.transform;
        return card;
    }

    // Sets the event while the card is hidden, then shows it; returns the sounds played.
    static string Show(RandomEventItem card, RandomEvent e)
    {
        // The event is assigned while the card is inactive, and the sound is checked when it turns
        // active. Clearing the record just before activation keeps only this show's sounds.
        card.gameObject.SetActive(false);
        card.RandomEvent = e;
        AudioSource.played.Clear();
        card.gameObject.SetActive(true);
        // Running until idle lets the card's show steps finish before its sprites, labels and
        // sounds are read.
        EngineHost.RunUntilIdle();
        return string.Join(",", AudioSource.played);
    }

    static void AssertOneOf(string text, params string[] variants)
    {
        // Event texts are chosen among variants, so any listed variant passes.
        Assert.Contains(text, variants);
    }

    [Fact]
    public void EventCardShowsTheRecruitedHeroWithItsQualityColoursTextAndSound()
    {
        RandomEventItem card = Card();
        // heroState 1 gives the "joins you" texts, and the theory below uses heroState 2 for the
        // "grows stronger" texts.
        string sound = Show(card, new RandomEvent { type = RandomEventType.FindHero, hero = new Hero((HeroId)1), heroState = 1 });
        Assert.Equal("sfx_gain_hero", sound);
        Assert.True(card.heroTexture.gameObject.activeSelf);
        Assert.False(card.resourceSprite.gameObject.activeSelf);
        Assert.Equal("hero_1", card.heroTexture.mainTexture.name);
        // The name label takes its colour from the hero's quality. effectColor is the outline
        // colour checked alongside it.
        Assert.Equal(new Color(1f, 0xa4 / 255f, 0f, 1f), card.heroNameLabel.color);
        Assert.Equal(new Color(0xfb / 255f, 1f, 0f, 1f), card.heroNameLabel.effectColor);
        string shown = EngineHost.Show("RandomEventItem");
        Assert.Contains("heroNameLabel \"Guan Yu\"", shown);
        // Either text variant is accepted. The shown dump is passed as the message so a failure
        // prints it.
        Assert.True(shown.Contains("eventLabel \"Guan Yu joins you!\"") || shown.Contains("eventLabel \"Guan Yu has come to serve you.\""), shown);
    }

    [Theory]
    [InlineData(3, 0x6e, 7, 0x9c, 255, 0x3e, 0xda)]
    [InlineData(2, 255, 255, 255, 0x3a, 0x9d, 255)]
    [InlineData(1, 255, 255, 255, 0x0a, 0x8d, 0x0b)]
    [InlineData(0, 255, 255, 255, 255, 255, 255)]
    public void HeroNameColoursFollowQuality(int quality, int r, int g, int b, int er, int eg, int eb)
    {
        RandomEventItem card = Card();
        // Quality is set directly on HeroData so each case picks its colour pair. Quality 0 gives
        // white on white.
        Hero hero = new Hero((HeroId)2) { HeroData = new HeroData { Quality = quality } };
        Show(card, new RandomEvent { type = RandomEventType.FindHero, hero = hero, heroState = 2 });
        Assert.Equal(new Color(r / 255f, g / 255f, b / 255f, 1f), card.heroNameLabel.color);
        Assert.Equal(new Color(er / 255f, eg / 255f, eb / 255f, 1f), card.heroNameLabel.effectColor);
        AssertOneOf(card.eventLabel.text, "Zhao Yun grows stronger!", "Zhao Yun has levelled up.");
    }

    // Each type's icon, frame scale, text (one of its variants, with its values) and sound.
    [Theory]
    [InlineData(RandomEventType.FindResource, "resource_1", 2, "sfx_gain_resource", "You dug up 30 Food!|Your scouts found 30 Food.")]
    [InlineData(RandomEventType.FindDoubleResource, "resource_1", 2, "sfx_gain_resource", "Double luck: 30 Food twice over!|A rich vein: 30 Food, doubled!")]
    [InlineData(RandomEventType.FindRobber, "resource_902", 2, "sfx_gain_nothing", "Bandits raid the city!|Robbers lurk outside the walls.")]
    [InlineData(RandomEventType.Nothing, "tiger_machine_node_nothing", 1, "sfx_gain_nothing", "Nothing happened.|A quiet day.|The wind blows; nothing else.")]
    [InlineData(RandomEventType.CrazyCollect, "resource_901", 2, "sfx_gain_resource", "The people gather with zeal!|A harvest frenzy!")]
    [InlineData(RandomEventType.FinishBuild, "resource_903", 2, "sfx_gain_resource", "A building is finished at once!|The builders work a miracle.")]
    [InlineData(RandomEventType.GetProp, "prop_1006", 2, "sfx_gain_resource", "You found 30 March token!|A traveller leaves you 30 March token.")]
    [InlineData(RandomEventType.SecretShopShow, "resource_907", 2, "sfx_gain_resource", "A secret shop opens!|A hidden merchant arrives.")]
    public void EventCardShowsEachTypeAsItsSwitchSays(RandomEventType type, string sprite, float scale, string sound, string texts)
    {
        RandomEventItem card = Card();
        // Every field is filled so each type can read what it needs. itemAddCount 30 appears in
        // the texts, Food gives resource_1, and the MovingAccelerationProp prop gives prop_1006
        // with "March token".
        RandomEvent e = new RandomEvent { type = type, itemAddCount = 30, resource = GameSystem.Resources[ResourceId.Food], prop = GameSystem.Props[PropId.MovingAccelerationProp] };
        Assert.Equal(sound, Show(card, e));
        Assert.False(card.heroTexture.gameObject.activeSelf);
        Assert.Equal(sprite, card.resourceSprite.spriteName);
        // Scale is read from the frame, not the icon, because the card scales the icon's parent.
        Assert.Equal(scale, card.resourceSprite.transform.parent.localScale.x);
        AssertOneOf(card.eventLabel.text, texts.Split('|'));
    }

    // GetTask with a task already there looks like Nothing but keeps the resource sound.
    [Theory]
    [InlineData(true, "tiger_machine_node_nothing", 1, "Nothing happened.|A quiet day.|The wind blows; nothing else.")]
    [InlineData(false, "resource_906", 2, "A messenger brings a new task.|A new task awaits you.")]
    public void GetTaskWithATaskShowsNothing(bool taskExist, string sprite, float scale, string texts)
    {
        RandomEventItem card = Card();
        // Both cases play sfx_gain_resource. When taskExist is true, only the icon, scale and text
        // switch to the Nothing ones.
        Assert.Equal("sfx_gain_resource", Show(card, new RandomEvent { type = RandomEventType.GetTask, taskExist = taskExist }));
        Assert.Equal(sprite, card.resourceSprite.spriteName);
        Assert.Equal(scale, card.resourceSprite.transform.parent.localScale.x);
        AssertOneOf(card.eventLabel.text, texts.Split('|'));
    }

    // A type the switch does not handle leaves the sound at zero: nothing plays, even after a
    // card that had one.
    [Fact]
    public void UnhandledTypeClearsTheSoundOfThePreviousEvent()
    {
        RandomEventItem card = Card();
        Assert.Equal("sfx_gain_nothing", Show(card, new RandomEvent { type = RandomEventType.FindRobber }));
        // Type 0 falls outside the switch. The empty result shows that no leftover
        // sfx_gain_nothing from the previous show plays.
        Assert.Equal("", Show(card, new RandomEvent { type = 0 }));
    }

    [Fact]
    public void ShopDiscountMarksTheMarket()
    {
        RandomEventItem card = Card();
        // Both market marks start hidden, so turning them on can only come from the ShopDiscount
        // event.
        Assert.False(UISystem.Instance.cityUI.marketDot.activeSelf || UISystem.Instance.marketUI.freeRefreshMark.activeSelf);
        Show(card, new RandomEvent { type = RandomEventType.ShopDiscount });
        Assert.Equal("resource_904", card.resourceSprite.spriteName);
        AssertOneOf(card.eventLabel.text, "The market has a discount!", "Traders lower their prices.");
        Assert.True(UISystem.Instance.cityUI.marketDot.activeSelf);
        Assert.True(UISystem.Instance.marketUI.freeRefreshMark.activeSelf);
    }

    [Theory]
    [InlineData(1, true, false)]
    [InlineData(2, true, true)]
    [InlineData(1, false, true)]
    [InlineData(0, false, false)]
    public void KillRobberCountsRobbersWithoutTheBoss(int robbers, bool boss, bool knight)
    {
        RandomEventItem card = Card();
        // The text mentions robbers only when the count minus the boss is above zero. For example,
        // 2 robbers with a boss gives 1, so the text includes it, while 1 robber with a boss gives
        // 0, so it does not.
        UISystem.Instance.cityUI.RobberCount = robbers;
        Robber.hasBoss = boss;
        Show(card, new RandomEvent { type = RandomEventType.KillRobber });
        // Robber.hasBoss is static, so it is reset before any assertion can throw and leak into
        // later tests.
        Robber.hasBoss = false;
        Assert.Equal("resource_905", card.resourceSprite.spriteName);
        Assert.Equal(knight, card.eventLabel.text.Contains("robbers"));
    }

    static ArrowIndicatorItem Arrows()
    {
        TestScene.Start();
        EngineHost.Execute("new ArrowIndicatorItem");
        return EngineHost.Find<ArrowIndicatorItem>();
    }

    static float Alpha(TweenAlpha arrow)
    {
        // Alpha is read from the UISprite that the TweenAlpha drives, not from the tween itself.
        return arrow.GetComponent<UISprite>().alpha;
    }

    [Fact]
    public void ArrowsFadeInThenPulseTowardHalfAlpha()
    {
        ArrowIndicatorItem a = Arrows();
        // The first flag shows the left arrow and the second the right, so only the left arrow
        // fades in and the right arrow stays at alpha 0.
        EngineHost.Execute("ArrowIndicatorItem.UpdateArrow true false");
        EngineHost.Wait(0.1f);
        Assert.InRange(Alpha(a.arrowLeftSprite), 0.4f, 0.7f);
        EngineHost.Wait(0.1f);
        // By 0.2 s the fade-in is done: the left arrow prints no alpha value while the right
        // prints alpha:0.
        Assert.Equal("  arrowLeftSprite\n  arrowRightSprite alpha:0\n", EngineHost.Show("ArrowIndicatorItem").Replace("\r", "").Substring("ArrowIndicatorItem\n".Length));
        EngineHost.Wait(1f);
        // The pulse then runs between 1 and 0.5 over about one second per half, so the alpha is
        // near 0.5 at 1.2 s and near 1 at 2.2 s.
        Assert.InRange(Alpha(a.arrowLeftSprite), 0.49f, 0.51f);
        EngineHost.Wait(1f);
        Assert.InRange(Alpha(a.arrowLeftSprite), 0.99f, 1f);
        EngineHost.Execute("ArrowIndicatorItem.UpdateArrow false false");
        // Hiding reaches alpha 0 within 0.23 s.
        EngineHost.Wait(0.23f);
        Assert.Equal(0f, Alpha(a.arrowLeftSprite));
    }

    // A hide cuts a fade-in short without starting the pulse; a show while pulsing, or a second
    // hide, restarts nothing.
    [Fact]
    public void ArrowStateGuards()
    {
        ArrowIndicatorItem a = Arrows();
        a.UpdateArrow(true, true);
        EngineHost.Wait(0.1f);
        // This hide lands mid fade-in, about 0.1 s into a 0.2 s fade-in. The second hide at 0.2 s
        // must not restart the fade-out.
        a.UpdateArrow(false, true);
        EngineHost.Wait(0.1f);
        a.UpdateArrow(false, true);
        EngineHost.Wait(0.1f);
        // At 0.3 s the fade-out is nearly done but not finished. Two seconds later the alpha is
        // still exactly 0, so no pulse began.
        Assert.InRange(Alpha(a.arrowLeftSprite), 0.001f, 0.1f);
        EngineHost.Wait(2f);
        Assert.Equal(0f, Alpha(a.arrowLeftSprite));
        a.UpdateArrow(true, true);
        // A show from hidden sets the right arrow's tween to pulse toward 0.5 in PingPong at once,
        // and the left arrow reaches full alpha within 0.23 s.
        Assert.Equal(0.5f, a.arrowRightSprite.to);
        Assert.Equal(UITweener.Style.PingPong, a.arrowRightSprite.style);
        EngineHost.Wait(0.23f);
        Assert.Equal(1f, Alpha(a.arrowLeftSprite));
    }

    [Fact]
    public void ArrowWithoutLoopStaysShown()
    {
        ArrowIndicatorItem a = Arrows();
        // With the loop off, a shown arrow finishes its fade-in and holds alpha 1 instead of
        // pulsing.
        a.enableLoopAlpha = false;
        a.UpdateArrow(false, true);
        EngineHost.Wait(2f);
        Assert.Equal(1f, Alpha(a.arrowRightSprite));
    }

    // Login: Iron 800, Wood 4000 (14 in the second test). Sword takes 2 Iron + 1 Wood, Bow 3 Wood, Food has no recipe.
    [Fact]
    public void ProducerCapsABatchByTheScarcestResourceLeft()
    {
        TestScene.Start();
        CondiEquipmentProducer p = new CondiEquipmentProducer();
        // A producer with no equipment can make nothing.
        Assert.Equal(0, p.CondiCanProducedCount);
        p.TakeEquipment(GameSystem.Resources[ResourceId.Sword]);
        p.TakeEquipment(GameSystem.Resources[ResourceId.Bow]);
        // Rates add up to Iron 2 and Wood 4 per item. The cap is min(800 / 2, 4000 / 4) = min(400,
        // 1000) = 400.
        Assert.Equal(400, p.CondiCanProducedCount);
        Assert.Equal(100, p.CondiProduce(100));
        Assert.Equal(300, p.CondiCanProducedCount);
        // A request above the cap is cut to what is left: 1000 asked, 300 produced.
        Assert.Equal(300, p.CondiProduce(1000));
        Assert.Equal(0, p.CondiCanProducedCount);
        p.Reset();
        // Reset drops the taken equipment, so the count returns to 0.
        Assert.Equal(0, p.CondiCanProducedCount);
    }

    [Fact]
    public void ProducerSumsRatesAndAccumulatesReservations()
    {
        TestScene.Start();
        // With Wood at 14, Wood is the scarcest resource: 14 / 4 = 3 items against 800 / 2 = 400
        // for Iron.
        GameSystem.SetResourceCount(ResourceId.Wood, 14);
        CondiEquipmentProducer p = new CondiEquipmentProducer();
        p.TakeEquipment(GameSystem.Resources[ResourceId.Food]);
        // Food has no recipe, so taking it adds no consuming resource.
        Assert.Empty(p.ConsumingResourceList);
        p.TakeEquipment(GameSystem.Resources[ResourceId.Sword]);
        p.TakeEquipment(GameSystem.Resources[ResourceId.Bow]);
        // Rates of the same resource are summed into one entry, Wood 1 + 3 = 4, listed after Iron.
        Assert.Equal("Iron:2,Wood:4", string.Join(",", p.ConsumingResourceList.Select(r => r.resourceId + ":" + r.rate)));
        Assert.Equal(2, p.CondiProduce(2));
        // The first batch reserved 8 Wood, which leaves 6 and room for one more item (6 / 4 = 1),
        // so 2 asked gives 1.
        Assert.Equal(1, p.CondiProduce(2));
        // Reservations accumulate over the three items: Iron 3 × 2 = 6 and Wood 3 × 4 = 12.
        Assert.Equal("6,12", string.Join(",", p.ConsumingResourceList.Select(r => r.condiConsumedCount)));
        // Only 14 - 12 = 2 Wood remains unreserved, below the 4 one item needs, so nothing is
        // made.
        Assert.Equal(0, p.CondiProduce(5));
    }
}
