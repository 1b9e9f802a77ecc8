/*
 * Drives the siege screen for one city: a city page with gate flags, declaring families and reward
 * buttons, an army page per gate that either lists troops sent before the war or replays the war
 * round by round, a lineup editor for the player's own troops, and recall and ranking pages.
 * Server replies arrive through NetworkManager callbacks that copy JSON into the fields here, into
 * GameSystem's soldier tables and into CitySummary, and then redraw labels and lists. The
 * AttackCityState property decides which views and buttons apply. Update advances the countdown,
 * the clouds and the war replay every frame. Start registers the instance and hides every page;
 * Init then loads the remaining prefabs, builds the lineup list and the two battlefield armies,
 * and asks the server for the current phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GOLib;
using GOLib.Common;
using GOLib.Tool;
using SLGSanGuo.DataClass;
using SimpleJson;
using UnityEngine;

public class AttackCityUI : BaseUI
{
    public UIAtlas attackCityAtlas;
    public UISprite[] dynamicSprites;
    
    /// <summary>
    /// Set in Start together with UISystem.Instance.attackCityUI, and several methods here reach
    /// this object through that second reference.
    /// </summary>
    public static AttackCityUI instance;
    
    /// <summary>
    /// Invoked by SetAtkCityArmysFinish after the server accepts a saved lineup; it may be null,
    /// and the call is skipped then.
    /// </summary>
    public Action Event_SetPreTroopFinish;

    private const string AC_WAR_START_END_TIME = "ac_war_start_end_time";
    private const string AC_END_TIME = "ac_end_time";
    /// <summary>
    /// Cap on pooled progress row objects: RefreshAttackProgressList keeps at most this many rows
    /// in usedAttackProgressItemList, and the wrap content reuses them across all shown rounds.
    /// ShowNextWarProgressItem starts auto-scrolling once more than this minus two rounds are
    /// shown.
    /// </summary>
    private const int Max_AttackProgress_Count = 11;
    /// <summary>
    /// Negative on purpose for RefreshClouds, which moves the clouds by the negated step, so they
    /// drift toward positive x at 7 units per second.
    /// </summary>
    public const float CLOUD_MOVE_SPEED = -7;
    /// <summary>
    /// Seconds per replayed war round: ComputeAcIndex divides elapsed siege time by it and Update
    /// counts warRoundTimer down from it. RefreshFlags also reuses it as the gap between flag rows.
    /// </summary>
    private const float WAR_ROUND_INTERVAL = 15;
    /// <summary>
    /// Units per second of real time that both battlefield armies move toward x = 0; starting 450
    /// units out, they meet after 3 seconds.
    /// </summary>
    public const float ARMY_MOVE_SPEED = 150;

    /// <summary>
    /// Start distance from the centre for both armies: the defender is placed at +450 and the
    /// attacker at −450.
    /// </summary>
    public static int ARMY_INIT_POS_X = 450;

    public GameObject cityPage;

    public UILabel acStateLabel;
    public UILabel aCStateCountDownLabel;
    public GameObject iconContainer;
    public GameObject buttonRank;
    public GameObject buttonRecallArmy;
    public GameObject buttonDailyReward;

    public GameObject glowBlue;
    public GameObject glowRed;

    public UILabel cityNameLabel;

    public UILabel cityLogsLabel;

    public UIScrollView cityLogsScrollView;

    public UILabel declareWarFamilysLabel1;
    public UILabel declareWarFamilysLabel2;
    public UIScrollView declareWarFamilysScrollView;

    public GameObject buttonDeclareWar;

    public GameObject[] eastFlags;
    public GameObject[] southFlags;
    public GameObject[] westFlags;
    public GameObject[] northFlags;

    public GameObject resultAttackWin;
    public GameObject resultDefenceWin;


    public FamilyIconContent cityFamilyIconContent;

    public UILabel cityFamilyLabel;

    public GameObject[] gateSmokes;
    public GameObject[] gateFires;

    public GameObject armysPage;
    public GameObject armysPageBlack;
    public UILabel armyPageTitleLabel;
    public GameObject armyAndBattleInfoRegion;
    public GameObject sendArmyRegion;
    public GameObject troopDetailPage;
    public GameObject adjustPosRegion;
    public GameObject pageBottom;
    public UIButtonState attackTab;
    public UIButtonState defenceTab;
    public UILabel totalAttackFightForceLabel;
    public UILabel totalDefenceFightForceLabel;
    public GameObject preAttackers;
    public GameObject preDefencers;
    public GameObject attackProgress;
    public UIGrid preAttackerList;
    public UIGrid preDefencerList;
    public PreAttackCityDetailContent preAttackCityDetailContent;
    public UILabel preAttackCityFightCountLabel;
    public UIGrid attackProgressList;
    public UIWrapContent attackProgressWrapcontent;
    public UIScrollView preAttackerScrollView;
    public UIScrollView preDefencerScrollView;
    public UIScrollView attackProgressScrollView;
    public GameObject armyPageTroopsBar;
    public GameObject armyPageSendTroopsBar;
    public UILabel totalFightForceLabel;
    public UITable preSendArmyList;
    public Transform recycle;
    public UILabel troopCountLabel;
    public SpeedUpDialog speedUpDialog;
    public GameObject sendPromptLabel;

    public GameObject recallArmyPage;
    public UIGrid recallArmyList;
    public GameObject recallArmyPageBar;

    public GameObject rankPageBar;
    public GameObject rankBarInfo;
    public UIButtonStateEx rankRewardButtonState;
    public UILabel selfRankInfo1;
    public UILabel selfRankInfo2;
    public UILabel selfRankInfo3;

    public UITable detailArmysTable;
    public HeadIconForScaleItem ownerIconItem;
    public UILabel ownerNameLabel;
    public UILabel familyLabel;
    public UILabel fightingForceLabel;
    public UILabel towerValueLabel;
    public UILabel wallValueLabel;
    public UIScrollView clouds;
    public UILabel battleFieldPrompt;
    public GameObject battleField;
    public GameObject armyContainer;

    public ParticleSystem warMaskSmoke;
    public ParticleSystem warThrows;
    public Transform helpTransform;

    private GameObject attackCityArmyItemPrefab;

    private GameObject attackCityProgressItemPrefab;

    /// <summary>
    /// Backing field of AttackCityState; Start writes it directly, which skips the setter's label
    /// and button refreshes.
    /// </summary>
    private AttackCityState attackCityState;

    private GameObject armyGroupItemPrefab;
    /// <summary>
    /// True once the lineup has been fetched for the current showing; AfterLoadAtlas clears it, and
    /// ArmyPageSwitchRegionToSendArmy fetches only while it is false.
    /// </summary>
    private bool hasGetAtkCityArmys;
    private int chosenCityNo;
    private GateId chosenGateId;
    /// <summary>
    /// Sum of FightingPower over GameSystem.NewPkSoldiers, kept by UpdateTotalFightingPower and
    /// sent with troop-sending and force-fight requests.
    /// </summary>
    private int myPreSendTroopFightForce;
    /// <summary>
    /// Marching tokens the last 501 reply asked for; held between the prompt and
    /// ConfirmCallbackNeedMarchToken, then reset to 0.
    /// </summary>
    private int needMarchTokenCount;
    private long arriveTimeStamp;
    private int sentTroopCount;
    private int chosenTroopId;
    private int chosenSpeedUpTroopId;
    /// <summary>
    /// Troop row whose adjust button was clicked last; the ChosenTroopId setter reads it, which is
    /// why AdjustPosOnClick assigns it first.
    /// </summary>
    private AttackCityArmyItem chosenArmyItem;
    /// <summary>
    /// Row whose head icon was clicked; RefreshTroop reads it when the troop detail reply arrives.
    /// </summary>
    private AttackCityArmyItem checkDetailArmyItem;
    private GameObject enemyArmyItemPrefab;
    private GameObject enemyArmySubItemPrefab;
    /// <summary>
    /// Running war totals for the chosen gate: they start from the reply's atkPowerTotal and
    /// defPowerTotal and shrink by each lost round's power in RefreshProgressFightForce, never
    /// below 0.
    /// </summary>
    private int acProgressTotalAtkPower;
    private int acProgressTotalDefPower;
    private GameObject attackCityArmyPrefab;
    private GameObject attackArmy;
    private GameObject defenceArmy;
    /// <summary>
    /// Set when CheckWarProgressStart finds the first round has begun; ShowArmysPage clears it so a
    /// newly opened gate waits again.
    /// </summary>
    private bool progressStarted;
    /// <summary>
    /// Lets CheckWarVFX start the particle systems once per approach; ResetWarVFX clears it.
    /// </summary>
    private bool warVFXStart;
    /// <summary>
    /// True once the current round's row has been added, so Update adds it only once;
    /// ShowNextWarProgressArmy clears it for the next round.
    /// </summary>
    private bool hasShowRoundItem;
    /// <summary>
    /// Last visibility requested; the atlas callbacks read it instead of a captured value.
    /// </summary>
    private bool mPageVisible;
    private bool showPKLog;
    private bool needGetArmyInfo;
    /// <summary>
    /// Milliseconds, compared with GameSystem.GetCurrentServerTimeLong by GetLeftSendArmyTime.
    /// </summary>
    private long sendArmyEndTime;
    /// <summary>
    /// Milliseconds, compared with GameSystem.GetCurrentServerTimeLong by GetLeftPreWarTime; the
    /// same instant is kept in seconds in AcStartTime.
    /// </summary>
    private long attackCityStartTime;
    private bool mIsInited;
    /// <summary>
    /// Whether the player's family owns ChosenCityNo; RefreshCityInfos sets it, and it picks the
    /// default tab, the troop cap shown and whether the defender tab opens.
    /// </summary>
    private bool isOurCity = true;

    /// <summary>
    /// Rows keyed by troop id for the attacker, defender and recall lists;
    /// RemoveAllAttackCityArmyItems returns all three to armyItemQueue.
    /// </summary>
    private Dictionary<int, AttackCityArmyItem> attackArmyItems = new Dictionary<int, AttackCityArmyItem>();
    private Dictionary<int, AttackCityArmyItem> defenceArmyItems = new Dictionary<int, AttackCityArmyItem>();
    private Dictionary<int, AttackCityArmyItem> recallArmyItems = new Dictionary<int, AttackCityArmyItem>();
    /// <summary>
    /// Pool shared by the three row dictionaries; rows keep the handlers added when they were
    /// created, so reuse adds none.
    /// </summary>
    private Queue<AttackCityArmyItem> armyItemQueue = new Queue<AttackCityArmyItem>(4);
    /// <summary>
    /// Detail rows currently shown in the troop detail page; RefreshTroop moves them to the two
    /// recycled queues before building new ones.
    /// </summary>
    private List<ArmySimpleInfoItem> soldierDetailItemList = new List<ArmySimpleInfoItem>(5);
    private List<ArmySimpleInfoItem> heroDetailItemList = new List<ArmySimpleInfoItem>(5);
    private Queue<ArmySimpleInfoItem> recycledSoldierItemQueue = new Queue<ArmySimpleInfoItem>(5);
    private Queue<ArmySimpleInfoItem> recycledHeroItemQueue = new Queue<ArmySimpleInfoItem>(10);
    /// <summary>
    /// Rows waiting for the delayed reposition passes that RepositionItemPrior1 and
    /// RepositionItemPrior2 run on later frames.
    /// </summary>
    private List<ArmySimpleInfoItem> needRepositionItemPrior1 = new List<ArmySimpleInfoItem>(5);
    private List<ArmySimpleInfoItem> needRepositionItemPrior2 = new List<ArmySimpleInfoItem>(5);
    /// <summary>
    /// Every round of the chosen gate's war as received; acPlayIndex walks through it.
    /// </summary>
    private List<AttackCityProgressData> acProgressDatas = new List<AttackCityProgressData>();
    /// <summary>
    /// Rounds already added to the progress list, in the order added; the wrap content maps
    /// realIndex −i to element i.
    /// </summary>
    private List<AttackCityProgressData> showedACProgressDatas = new List<AttackCityProgressData>();
    /// <summary>
    /// Progress row pool: rows move between this queue and usedAttackProgressItemList, parented
    /// under recycle while idle.
    /// </summary>
    private Queue<AttackCityProgressItem> recycledAttackProgressItemQueue = new Queue<AttackCityProgressItem>();
    private List<AttackCityProgressItem> usedAttackProgressItemList = new List<AttackCityProgressItem>();

    /// <summary>
    /// Working copies of the army positions; UpdateArmyPos changes them and writes them back to the
    /// transforms each frame.
    /// </summary>
    private Vector3 attackArmyPos;
    private Vector3 defenceArmyPos;
    /// <summary>
    /// Makes the first replayed round dress both armies; later rounds redress only the side that
    /// lost the previous round.
    /// </summary>
    private bool isFirstBattle = true;
    /// <summary>
    /// Seconds left in the current round; −1 means no round is counting down.
    /// </summary>
    private float warRoundTimer = -1;
    /// <summary>
    /// Index into acProgressDatas of the round being replayed; a value at or above its count means
    /// the replay has finished.
    /// </summary>
    private int acPlayIndex = -1;
    /// <summary>
    /// Per-gate troop power totals indexed by (int)GateId; −1 means not fetched for this city yet,
    /// and the labels show "?????" then.
    /// </summary>
    private int[] attackerTotalFightForce = new int[6];
    private int[] defencerTotalFightForce = new int[6];
    /// <summary>
    /// Player's own rank, kill count and claim flag, filled by AcRankDataFinish and read by the
    /// reward button.
    /// </summary>
    private SelfRankData selfRankData = new SelfRankData();

    public bool ShowPKLog
    {
        get { return showPKLog; }
        set { showPKLog = value; }
    }

    public int SentTroopCount
    {
        get { return sentTroopCount; }
        set { sentTroopCount = value; }
    }

    private double sendArmyTimeEnd;
    private double acStartTime;
    public AttackCityState AttackCityState
    {
        get { return attackCityState; }
        // Every assignment, even of the same value, hides both result banners and the rank button,
        // refreshes the state and countdown labels and the world map, then reapplies the per-state
        // extras below.
        set
        {
            attackCityState = value;

            resultAttackWin.SetActive(false);
            resultDefenceWin.SetActive(false);
            buttonRank.SetActive(false);

            acStateLabel.text = GetACStateStr();
            RefreshStateCountDownLabel();

            UISystem.Instance.worldMapUI.RefreshACState();

            // Entering DeclareAndSendArmy clears the family's DeclareWarCityId, the value
            // RefreshButtonDeclareWar and ArmysPageSendTroopsButtonOnClick compare with.
            if (AttackCityState == AttackCityState.DeclareAndSendArmy)
            {
                if (Player.Family != null)
                {
                    Player.Family.DeclareWarCityId = 0;
                }
            }
            else if (AttackCityState == AttackCityState.Result)
            {
                // warResult 1 shows the attacker-win banner and 2 the defender-win banner; any
                // other value leaves both hidden.
                resultAttackWin.SetActive(CitySummary.Instance.warResult == 1);
                resultDefenceWin.SetActive(CitySummary.Instance.warResult == 2);
                buttonRank.SetActive(true);
            }
            RefreshButtonDeclareWar();

            UpdatePreAttackCityFightCount();
        }
    }

    /// <summary>
    /// States that compare greater than None map to the text key "ac_state_" plus the numeric
    /// state; None and anything below gives an empty string.
    /// </summary>
    public string GetACStateStr()
    {
        string acStateStr = String.Empty;
        if (attackCityState > AttackCityState.None)
        {
            acStateStr = TextManager.GetText(String.Format("ac_state_{0}", (int)attackCityState));
        }
        return acStateStr;
    }

    /// <summary>
    /// Update calls this every frame while visible, so the countdown ticks; only DeclareAndSendArmy
    /// and PreWar have a target time, other states blank the label.
    /// </summary>
    public void RefreshStateCountDownLabel()
    {
        if (AttackCityState == AttackCityState.DeclareAndSendArmy)
        {
            TimeSpan leftTime = UISystem.Instance.attackCityUI.GetLeftSendArmyTime();
            // The left time is split into day, hour, minute and second parts; 90,061,000 ms left
            // gives 1, 1, 1 and 1.
            aCStateCountDownLabel.text = String.Format(LocalizationTool.GetText(AC_END_TIME), String.Format(LocalizationTool.GetText("time_style_ddhhmmss_"), leftTime.Days, leftTime.Hours, leftTime.Minutes, leftTime.Seconds));
        }
        else if (AttackCityState == AttackCityState.PreWar)
        {
            TimeSpan leftTime = UISystem.Instance.attackCityUI.GetLeftPreWarTime();
            aCStateCountDownLabel.text = String.Format(LocalizationTool.GetText(AC_WAR_START_END_TIME), String.Format(LocalizationTool.GetText("time_style_ddhhmmss_"), leftTime.Days, leftTime.Hours, leftTime.Minutes, leftTime.Seconds));
        }
        else
        {
            aCStateCountDownLabel.text = String.Empty;
        }
    }

    public double SendArmyTimeEnd
    {
        get { return sendArmyTimeEnd; }
        set { sendArmyTimeEnd = value; }
    }

    public double AcStartTime
    {
        get { return acStartTime; }
        set { acStartTime = value; }
    }

    public bool NeedGetArmyInfo
    {
        get { return needGetArmyInfo; }
        set { needGetArmyInfo = value; }
    }

    public bool IsInited
    {
        get { return mIsInited; }
    }

    /// <summary>
    /// Difference between the stored end time and server time in milliseconds; it turns negative
    /// once the end has passed, and the label then shows negative parts.
    /// </summary>
    public TimeSpan GetLeftSendArmyTime()
    {
        return TimeSpan.FromMilliseconds(sendArmyEndTime - GameSystem.GetCurrentServerTimeLong());
    }

    public TimeSpan GetLeftPreWarTime()
    {
        return TimeSpan.FromMilliseconds(attackCityStartTime - GameSystem.GetCurrentServerTimeLong());
    }

    void Start()
    {
        // Both registrations point at this object, so code using either the static instance or
        // UISystem's field reaches the same screen.
        instance = this;
        UISystem.Instance.attackCityUI = this;

        // Written to the field rather than the property, so none of the setter's refreshes run
        // before Init.
        attackCityState = AttackCityState.Close;
        pageGameObject.SetActive(false);
        armysPage.SetActive(false);
        recallArmyPage.SetActive(false);
        pageBottom.SetActive(false);

        armyPageTroopsBar.SetActive(false);
        armyPageSendTroopsBar.SetActive(false);
        recallArmyPageBar.SetActive(false);

        rankPageBar.SetActive(false);

        // The null checks keep these prefabs from loading again if Start runs a second time.
        if (attackCityArmyItemPrefab == null)
        {
            attackCityArmyItemPrefab = Resources.Load("Prefab/AttackCityArmyItem") as GameObject;
        }

        if (attackCityProgressItemPrefab == null)
        {
            attackCityProgressItemPrefab = Resources.Load("Prefab/AttackCityProgressItem") as GameObject;
        }

        // Attacker tab starts pressed; ShowArmysPage later presses the tab that fits the city.
        attackTab.Press = true;
        defenceTab.Press = false;

        // The lineup table orders its rows with ArmyGroupUI.SortBySoldierId_DESC on every
        // Reposition.
        preSendArmyList.sorting = UITable.Sorting.Custom;
        preSendArmyList.onCustomSort = ArmyGroupUI.SortBySoldierId_DESC;

        speedUpDialog.gameObject.SetActive(false);
        declareWarFamilysLabel1.text = String.Empty;
        declareWarFamilysLabel2.text = String.Empty;
    }

    /// <summary>
    /// Each call adds another pair of army children to armyContainer and another set of event
    /// handlers; IsInited reports that it has run.
    /// </summary>
    public void Init()
    {
        if (enemyArmyItemPrefab == null)
        {
            enemyArmyItemPrefab = Resources.Load("Prefab/EnemyArmyItem") as GameObject;
        }

        if (enemyArmySubItemPrefab == null)
        {
            enemyArmySubItemPrefab = Resources.Load("Prefab/EnemyArmySubItem") as GameObject;
        }

        if (attackCityArmyPrefab == null)
        {
            attackCityArmyPrefab = Resources.Load("Prefab/AttackCityArmy") as GameObject;
        }

        InitSendArmyInfo();

        // The defender sits at +450 facing the default way; the attacker at −450 gets x scale
        // −0.7, mirroring the same prefab so the two face each other.
        defenceArmy = NGUITools.AddChild(armyContainer, attackCityArmyPrefab);
        defenceArmyPos.x = ARMY_INIT_POS_X;
        defenceArmy.transform.localPosition = defenceArmyPos;
        defenceArmy.transform.localScale = new Vector3(0.7f, 0.7f, 1);
        attackArmy = NGUITools.AddChild(armyContainer, attackCityArmyPrefab);
        attackArmyPos.x = -ARMY_INIT_POS_X;
        attackArmy.transform.localPosition = attackArmyPos;
        attackArmy.transform.localScale = new Vector3(-0.7f, 0.7f, 1);

        // Activated here and stopped at once by ResetWarVFX, so the effects play only after
        // CheckWarVFX starts them.
        warMaskSmoke.gameObject.SetActive(true);
        warThrows.gameObject.SetActive(true);

        ResetWarVFX();

        // The lineup is fetched here only when NeedGetArmyInfo was set before Init ran;
        // HandleAtkCityArmysData clears it.
        if (NeedGetArmyInfo)
        {
            GetAtkCityArmysInfo();
        }

        // The reply assigns the AttackCityState property, so the setter's refreshes run when it
        // arrives.
        NetworkManager.GetAttackCityState(GetAttackCityStateCallback);

        // The wrap content asks InitializeAttackProgressItem to fill each row as rows move into
        // place.
        attackProgressWrapcontent.onInitializeItem = InitializeAttackProgressItem;

        // Closes the save dialog when the army info page enters its queue while this page is
        // visible.
        UISystem.Instance.armyInfoUI.Event_EnterQueue += delegate(BaseUI a)
        {
            if (IsVisible)
            {
                UISystem.CloseSaveDialog();
            }
        };

        preAttackCityDetailContent.Init();

        // Keeps the pre-fight count label current whenever the player's remaining count changes.
        Player.Instance.Event_PreAttackCityFightCountChanged += UpdatePreAttackCityFightCount;
        UpdatePreAttackCityFightCount();


        mIsInited = true;
    }

    private void ResetWarVFX()
    {
        warMaskSmoke.Stop();
        warThrows.Stop();
        warVFXStart = false;
    }

    /// <summary>
    /// Starts smoke and throwing particles once the attacker passes x = −200, which is 250 units
    /// into its 450-unit approach, about 1.67 seconds at ARMY_MOVE_SPEED.
    /// </summary>
    void CheckWarVFX()
    {
        if (warVFXStart == false && attackArmyPos.x >= -200)
        {
            if (warMaskSmoke.isPlaying == false)
            {
                warMaskSmoke.Play();
            }
            if (warThrows.isPlaying == false)
            {
                warThrows.Play();
            }

            warVFXStart = true;
        }
    }

    /// <summary>
    /// Which tab's list is shown; GetCityGatePreWarDataFinish reads it when a reply arrives to pick
    /// the grid, dictionary and total it fills.
    /// </summary>
    private bool showAttackerTab = true;

    public void ShowPage(int cityNo)
    {
        // Points the world map at the state the NPC city data lists for this city.
        UISystem.Instance.worldMapUI.CurrentStateId = DataManager.GetNPCCityData(cityNo).State;

        RefreshDeclareWarFamilys();

        // ChosenCityNo must be set before RefreshCityInfos, which decides isOurCity from it.
        ChosenCityNo = cityNo;
        RefreshCityInfos(ChosenCityNo);
        troopDetailPage.SetActive(false);

        // Picks the progress list or the two pre-war lists before the page becomes visible.
        CheckAttackCityState();

        SetPageVisible(true);
        cityPage.SetActive(true);
        armysPage.SetActive(false);
        recallArmyPage.SetActive(false);
        iconContainer.SetActive(true);

        resultAttackWin.SetActive(false);
        resultDefenceWin.SetActive(false);
        buttonRank.SetActive(false);

        // Result banners are set here as well, since the setter only sets them when the state is
        // assigned.
        if (AttackCityState == AttackCityState.Result)
        {
            resultAttackWin.SetActive(CitySummary.Instance.warResult == 1);
            resultDefenceWin.SetActive(CitySummary.Instance.warResult == 2);
            buttonRank.SetActive(true);
        }
        RefreshButtonDeclareWar();

        // Cleared here; ShowArmysPage presses the real default tab for the city.
        showAttackerTab = false;

        // Resets gate totals 0 to 4 to −1, so a gate shows "?????" until a reply for this city
        // fills it.
        for (int i = 0; i < 5; i++)
        {
            attackerTotalFightForce[i] = -1;
            defencerTotalFightForce[i] = -1;
        }

        if (CitySummary.Instance.HasDailyReward(ChosenCityNo))
        {
            buttonDailyReward.SetActive(true);
        }
        else
        {
            buttonDailyReward.SetActive(false);
        }

        // Recall is hidden during PreWar and InWar; in other phases it shows only when CitySummary
        // reports an nRecall above 0.
        if (AttackCityState == AttackCityState.PreWar || AttackCityState == AttackCityState.InWar)
        {
            buttonRecallArmy.SetActive(false);
        }
        else
        {
            buttonRecallArmy.SetActive(CitySummary.Instance.nRecall > 0);
        }

        // Gate smoke shows only while InWar and with at least one declared family.
        if (AttackCityState == AttackCityState.InWar && CitySummary.Instance.declareFamilys.Count > 0)
        {
            foreach (GameObject smoke in gateSmokes)
            {
                smoke.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject smoke in gateSmokes)
            {
                smoke.SetActive(false);
            }
        }
    }


    // 此方法用于从家族占领城池
    public void ShowPageForFamilyUsed(int cityNo)
    {
        // Skips SetPageVisible: it sets mPageVisible itself and loads the atlas with
        // AfterLoadAtlasForFamilyUsed, which shows the page without popping the page stack,
        // without the help tip and without the war music.
        ChosenCityNo = cityNo;
        RefreshCityInfos(ChosenCityNo);

        troopDetailPage.SetActive(false);

        CheckAttackCityState();

        cityPage.SetActive(true);
        iconContainer.SetActive(true);

        mPageVisible = true;

        DynamicAtlasProvider.Instance.ProvideAtlasForPage(DynamicAtlasEnum.AttackCity, pageGameObject, dynamicSprites, AfterLoadAtlasForFamilyUsed);

    }


    // 此方法用于从家族占领城池时关闭
    public void ClosePageForFamilyUsed()
    {
        // Calls the base directly, so the main, city and world map pages are not restored as the
        // override's hide path does.
        base.SetPageVisible(false);

        DynamicAtlasProvider.Instance.CancelProvideAtlasForPage(DynamicAtlasEnum.AttackCity, pageGameObject);

        GameSystem.AttackCityMode = false;
        mPageVisible = false;
    }


    public void CheckAttackCityState()
    {
        // InWar and Result show the progress list; every other state shows the pre-war attacker
        // and defender lists.
        if (AttackCityState == AttackCityState.InWar || AttackCityState == AttackCityState.Result)
        {
            attackProgress.SetActive(true);
            preAttackers.SetActive(false);
            preDefencers.SetActive(false);
        }
        else
        {
            attackProgress.SetActive(false);
            preAttackers.SetActive(true);
            preDefencers.SetActive(true);
        }
    }

    /// <summary>
    /// Showing is deferred: the base visibility changes in AfterLoadAtlas once the atlas is
    /// provided. Hiding cancels the atlas request, hides the base, brings back the main and city
    /// pages, tells the world map and clears AttackCityMode.
    /// </summary>
    public override void SetPageVisible(bool visible, int popStackCount = 0, int changeVisibleCount = 0)
    {
        mPageVisible = visible;

        if (visible)
        {
            DynamicAtlasProvider.Instance.ProvideAtlasForPage(DynamicAtlasEnum.AttackCity, pageGameObject, dynamicSprites, AfterLoadAtlas);
            // War music plays only when the state is not None.
            if (UISystem.Instance.attackCityUI.AttackCityState != AttackCityState.None)
            {
                SoundSystem.Instance.PlayBgmAttackCityWar();
            }
        }
        else
        {
            base.SetPageVisible(false);
            DynamicAtlasProvider.Instance.CancelProvideAtlasForPage(DynamicAtlasEnum.AttackCity, pageGameObject);

            base.SetPageVisible(visible, popStackCount, changeVisibleCount);
            UISystem.Instance.mainUI.SetPageVisible(true);
            UISystem.Instance.cityUI.SetPageVisible(true);
            UISystem.Instance.worldMapUI.EnterFromAttackCity();

            GameSystem.AttackCityMode = false;
        }
    }

    /// <summary>
    /// Reads mPageVisible when it runs, so a hide requested before the atlas arrives leaves the
    /// page hidden.
    /// </summary>
    private void AfterLoadAtlas()
    {
        base.SetPageVisible(mPageVisible);
        
        if (mPageVisible)
        {
            // Forces a fresh lineup fetch the next time the send region opens.
            hasGetAtkCityArmys = false;
            // PopPage runs between two base.SetPageVisible calls, so this page ends visible after
            // the pop.
            UISystem.PopPage();
            base.SetPageVisible(mPageVisible);
            GameSystem.AttackCityMode = true;

            // The shown state is saved before the tip opens, so the tip appears at most once per
            // saved record.
            if (!OnceHelpTipRecorder.LoadShowState(OnceHelpTipKey.attackCity))
            {
                OnceHelpTipRecorder.SaveShowState(OnceHelpTipKey.attackCity, true);
                UISystem.ShowHelpTipOnceDialog(LocalizationTool.GetText("once_help_tip_attackCity"), LocalizationTool.GetText("once_help_title_attackCity"), helpTransform);
            }
        }
    }

    private void AfterLoadAtlasForFamilyUsed()
    {
        if (mPageVisible)
        {
            hasGetAtkCityArmys = false;
            
            base.SetPageVisible(mPageVisible);
            GameSystem.AttackCityMode = true;
        }
    }

    /// <summary>
    /// Deferred work run at the end of Update, even while hidden; ShowNextWarProgressItem sets
    /// needWrapContent so WrapContent runs on the next frame after SpringPanel starts.
    /// </summary>
    private bool needRefreshAttackProgressList = false;
    private bool needWrapContent = false;

    public void Update()
    {
        if (IsVisible)
        {
            RefreshStateCountDownLabel();

            // The replay runs only while visible, in InWar or Result, with the army page open and
            // at least one round loaded.
            if (AttackCityState == AttackCityState.InWar || AttackCityState == AttackCityState.Result)
            {
                if (armysPage.activeSelf)
                {
                    RefreshClouds();
                    if (acProgressDatas.Count > 0)
                    {
                        // Until CheckWarProgressStart sees that the first round has begun, nothing
                        // plays.
                        if (!progressStarted)
                        {
                            CheckWarProgressStart();
                        }
                        else if (acPlayIndex < acProgressDatas.Count)
                        {
                            CheckWarVFX();
                            // With the 15-second round, the round's row appears once 1.5 seconds
                            // have passed (timer below 13.5) and the result resolves when the
                            // timer reaches 0.
                            if (warRoundTimer > 0)
                            {
                                warRoundTimer -= Time.deltaTime;
                                if (!hasShowRoundItem && warRoundTimer < WAR_ROUND_INTERVAL - 1.5f)
                                {
                                    ShowNextWarProgressItem(acPlayIndex);
                                }
                                if (warRoundTimer <= 0)
                                {
                                    // Set to −1 before ShowNextWarProgressResult, which restarts
                                    // it at 15 only if another round follows.
                                    warRoundTimer = -1;
                                    ShowNextWarProgressResult();
                                }
                            }

                            // Armies keep moving every frame of an active replay, including the
                            // pause after a round resolves.
                            UpdateArmyPos();
                        }
                    }
                }
            }
        }

        if (needRefreshAttackProgressList)
        {
            RefreshAttackProgressList();
            needRefreshAttackProgressList = false;
        }
        if (needWrapContent)
        {
            attackProgressWrapcontent.WrapContent();
            needWrapContent = false;
        }
    }

    /// <summary>
    /// Uses RealTime.deltaTime; at 60 frames per second the step is −7/60 ≈ −0.117, so the clouds
    /// move about +0.117 per frame.
    /// </summary>
    private void RefreshClouds()
    {
        float moveStep = CLOUD_MOVE_SPEED * RealTime.deltaTime;
        clouds.MoveRelative(new Vector3(-moveStep, 0f, 0f));
    }

    public void RefreshOwnerInfo()
    {
        // A positive owner family id shows its icon and a label of server id, the server_short
        // text and the family name; otherwise a fixed icon id 999999 and only the name.
        if (CitySummary.Instance.ownerFamilyId > 0)
        {
            cityFamilyIconContent.Reset(CitySummary.Instance.icon, CitySummary.Instance.outline, CitySummary.Instance.iconStr);
            cityFamilyLabel.text = string.Format("{0}{1} {2}", CitySummary.Instance.ownerServerId, TextManager.GetText("server_short"), CitySummary.Instance.ownerFamilyName);
        }
        else
        {
            cityFamilyIconContent.Reset(999999, CitySummary.Instance.outline, CitySummary.Instance.iconStr);
            cityFamilyLabel.text = string.Format("{0}", CitySummary.Instance.ownerFamilyName);
        }
    }

    public void RefreshCityInfos(int cityNo)
    {
        cityNameLabel.text = TextManager.GetText(string.Format("npc_city_name_{0}", cityNo));
        RefreshOwnerInfo();
        // Ownership comes from the family's OwnCityList: owned cities glow blue and set isOurCity,
        // others glow red; no family counts as not owned.
        if (Player.Family != null && Player.Family.OwnCityList.Contains(cityNo))
        {
            isOurCity = true;
            glowBlue.SetActive(true);
            glowRed.SetActive(false);
        }
        else
        {
            isOurCity = false;
            glowBlue.SetActive(false);
            glowRed.SetActive(true);
        }
        acStateLabel.text = GetACStateStr();
        RefreshFlags();

        UpdatePreAttackCityFightCount();
    }

    /// <summary>
    /// True shows the lineup editor and its bar, false the gate's troop or battle view; the title
    /// always names the chosen gate.
    /// </summary>
    public void ArmyPageSwitchRegionToSendArmy(bool showSendArmy)
    {
        sendArmyRegion.SetActive(showSendArmy);
        armyAndBattleInfoRegion.SetActive(!showSendArmy);
        armyPageTroopsBar.SetActive(!showSendArmy);
        armyPageSendTroopsBar.SetActive(showSendArmy);

        string gateName = TextManager.GetText(String.Format("gate_{0}", (int)chosenGateId));
        if (showSendArmy)
        {
            armyPageTitleLabel.text = String.Format(TextManager.GetText("arrange_armys_gate"), gateName);
        }
        else
        {
            armyPageTitleLabel.text = gateName;
        }

        // The lineup is fetched once per showing; GetAtkCityArmysFinish sets hasGetAtkCityArmys
        // afterwards.
        if (showSendArmy && !hasGetAtkCityArmys)
        {
            NetworkManager.GetAtkCityArmys(GetAtkCityArmysFinish);
        }
    }

    /// <summary>
    /// Applies the reply through HandleAtkCityArmysData only, without redrawing the lineup rows or
    /// marking the lineup fetched.
    /// </summary>
    public void GetAtkCityArmysInfo()
    {
        NetworkManager.GetAtkCityArmys(HandleAtkCityArmysData);
    }

    /// <summary>
    /// Rebuilds the visible tab's list: every row goes back to the pool first, then one row per
    /// troop in reply order. A non-OK code leaves the lists untouched.
    /// </summary>
    public void GetCityGatePreWarDataFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("GetCityGatePreWarDatafinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // Also empties the recall list, since all three lists share one pool.
            RemoveAllAttackCityArmyItems();

            var datas = data["data"] as JsonArray;
            if (datas != null)
            {
                // The chosen gate's total restarts at 0 and then sums each troop's power; with an
                // empty array it stays 0, not −1.
                if (showAttackerTab)
                {
                    attackerTotalFightForce[(int)chosenGateId] = 0;
                }
                else
                {
                    defencerTotalFightForce[(int)chosenGateId] = 0;
                }



                foreach (JsonObject jo in datas)
                {
                    int boshu = Convert.ToInt32(jo["boshu"]);
                    int serverid = Convert.ToInt32(jo["serverid"]);
                    int id = Convert.ToInt32(jo["uid"]);
                    int troopId = Convert.ToInt32(jo["troopid"]);
                    string playerName = jo["nick"].ToString();
                    string familyName = jo["teamName"].ToString();
                    int fightingForce = Convert.ToInt32(jo["power"]);
                    int icon = Convert.ToInt32(jo["icon"]);
                    long timeStamp = Convert.ToInt64(jo["tArrive"]);
                    long protectEnd=0;
                    // tProtect is optional and passes as 0 when the reply omits it.
                    if(jo.ContainsKey("tProtect"))
                    {
                        protectEnd = Convert.ToInt64(jo["tProtect"]);
                    }
                    UIGrid grid = preAttackerList;
                    if (!showAttackerTab)
                    {
                        grid = preDefencerList;
                    }
                    AttackCityArmyItem aaci = AddAttackCityArmyItem(grid);
                    aaci.SetSendInfoContent(boshu, serverid, id, troopId, playerName, icon, fightingForce, timeStamp, familyName, showAttackerTab, protectEnd);
                    if (showAttackerTab)
                    {
                        attackerTotalFightForce[(int)chosenGateId] += fightingForce;
                        // Dictionary.Add throws on a repeated key, so a troop id may appear only
                        // once per reply.
                        attackArmyItems.Add(aaci.TroopId, aaci);
                    }
                    else
                    {
                        defencerTotalFightForce[(int)chosenGateId] += fightingForce;
                        defenceArmyItems.Add(aaci.TroopId, aaci);
                    }
                }
                if (showAttackerTab)
                {
                    preAttackerList.Reposition();
                    preAttackerScrollView.ResetPosition();

                    // Shows the listed count against the side's cap, for example "3/" followed by
                    // AC_GATE_ATTACK_TROOP_COUNT_MAX.
                    troopCountLabel.text = string.Format("{0}/{1}", attackArmyItems.Count, Constant.AC_GATE_ATTACK_TROOP_COUNT_MAX);
                }
                else
                {
                    preDefencerList.Reposition();
                    preDefencerScrollView.ResetPosition();

                    troopCountLabel.text = string.Format("{0}/{1}", defenceArmyItems.Count, Constant.AC_GATE_DEFENCE_TROOP_COUNT_MAX);
                }

                RefreshArmyPageFightForce();
            }
        }
    }

    public void RecallListFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("RecallListFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            RemoveAllAttackCityArmyItems();

            var datas = data["data"] as JsonArray;
            if (datas != null)
            {
                foreach (JsonObject jo in datas)
                {
                    int heroid = 0;
                    int troopId = Convert.ToInt32(jo["troopid"]);
                    var soldiers = jo["troop"] as JsonArray;
                
                    // Fight force is computed from the whole troop with the attacker role.
                    int fightForce = GameSystem.CalculateArmyFightingForce(GameSystem.ConstructSolderList(soldiers, (int)DataConst.ACROLE.ATTACK), (int)DataConst.ACROLE.ATTACK);
                    // Looks for the first positive hid: the inner break leaves the hero loop, the
                    // outer break the soldier loop. With no positive hid, heroid ends as the last
                    // value read, or 0 when no heroes are listed.
                    foreach(JsonObject sol in soldiers)
                    {
                        var heros = sol["heros"] as JsonArray;
                        foreach(JsonObject hero in heros)
                        {
                            heroid = Convert.ToInt32(hero["hid"]);
                            if(heroid > 0)
                            {
                                break;
                            }
                        }
                        if(heroid > 0)
                        {
                            break;
                        }
                    }

                    AttackCityArmyItem aaci = AddAttackCityArmyItem(recallArmyList);
                    aaci.SetRecallInfoContent(troopId, heroid, fightForce);

                    
                    recallArmyItems.Add(aaci.TroopId, aaci);
                }

                recallArmyList.Reposition();
                // The scroll view is found by walking up from the grid with GetComponentInParent.
                recallArmyList.GetComponentInParent<UIScrollView>().ResetPosition();
            }
        }
    }

    public void GetAtkCityArmysFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("GetAtkCityArmysFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // Applies the lineup, then redraws every group row, writes the position numbers and
            // re-sorts the table.
            HandleAtkCityArmysData(data);

            ArmyGroupItem[] groupItems = preSendArmyList.GetComponentsInChildren<ArmyGroupItem>();
            foreach (ArmyGroupItem item in groupItems)
            {
                item.UpdateAll();
            }
            hasGetAtkCityArmys = true;
            RefreshArmyBattlePos();

            preSendArmyList.Reposition();
            preSendArmyList.GetComponentInParent<UIScrollView>().ResetPosition();
        }
    }

    /// <summary>
    /// Replaces both the saved lineup (attackCityPkSoldiers) and the working lineup (NewPkSoldiers)
    /// with the server's, so CheckPKArmyChanged reports no change right after. A troop with pos 0
    /// stays out of the lineup but still gets its heroes.
    /// </summary>
    public void HandleAtkCityArmysData(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("HandleAtkCityArmysData --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // AttackCityMode is forced true for these writes and restored to its earlier value
            // afterwards.
            bool attackCityModeTemp = GameSystem.AttackCityMode;
            GameSystem.AttackCityMode = true;

            GameSystem.attackCityPkSoldiers.Clear();
            GameSystem.NewPkSoldiers.Clear();
            JsonArray troopArray = data["troop"] as JsonArray;
            foreach (JsonObject troop in troopArray)
            {
                SoldierId sid = (SoldierId)Convert.ToInt32(troop["sid"]);
                int pos = Convert.ToInt32(troop["pos"]);
                if (pos > 0)
                {
                    // Both dictionaries are cleared above, so a sid repeated in one reply makes
                    // Add throw.
                    GameSystem.attackCityPkSoldiers.Add(sid, pos);
                    GameSystem.NewPkSoldiers.Add(sid, pos);
                    GameSystem.Soldiers[sid].AttackCityPreparedSoldierStorage.IsSelected = true;
                }
                GameSystem.Soldiers[sid].Level = GameSystem.Soldiers[sid].Level;

                var heroDatas = troop["heros"] as JsonArray;
                List<Hero> heros = new List<Hero>();
                for (int i = 0; i < heroDatas.Count; i++)
                {
                    heros.Add(GameSystem.Heros[(HeroId)Convert.ToInt32(heroDatas[i])]);
                }
                GameSystem.Soldiers[sid].AttackCityPreparedSoldierStorage.SetHerosToList(heros);
                NeedGetArmyInfo = false;
            }
            GameSystem.AttackCityMode = attackCityModeTemp;
        }
    }

    public void ShowArmysPage()
    {
        armyPageTitleLabel.text = TextManager.GetText(string.Format("gate_{0}", chosenGateId));

        armysPage.SetActive(true);
        adjustPosRegion.SetActive(true);
        ArmyPageSwitchRegionToSendArmy(false);

        // Drops any previous gate's replay; the in-war reply refills the rounds.
        acProgressDatas.Clear();
        progressStarted = false;

        attackProgressWrapcontent.SortBasedOnScrollMovement();
        attackProgressScrollView.ResetPosition();

        if (AttackCityState == AttackCityState.InWar || AttackCityState == AttackCityState.Result)
        {
            battleField.SetActive(true);
            armysPageBlack.SetActive(false);
            cityPage.SetActive(false);
            iconContainer.SetActive(false);
            pageBottom.SetActive(false);
            // The adjust region sits at y −45 during war or result and at y 39 before it.
            Vector3 localPo = adjustPosRegion.transform.localPosition;
            localPo.y = -45;
            adjustPosRegion.transform.localPosition = localPo;
            NetworkManager.GetCityGateInWarData(isOurCity, ChosenCityNo, (int)chosenGateId, GetCityGateInWarDataFinish);
        }
        else
        {
            battleField.SetActive(false);
            armysPageBlack.SetActive(true);
            pageBottom.SetActive(true);
            Vector3 localPo = adjustPosRegion.transform.localPosition;
            localPo.y = 39;
            adjustPosRegion.transform.localPosition = localPo;
            // The cap shown is the defence cap for an owned city and the attack cap otherwise; the
            // reply requested below rewrites this label.
            troopCountLabel.text = string.Format("{0}/{1}", attackArmyItems.Count, isOurCity ? Constant.AC_GATE_DEFENCE_TROOP_COUNT_MAX : Constant.AC_GATE_ATTACK_TROOP_COUNT_MAX);
            // −1 means this gate was not fetched for this city yet, so "?????" stands in until the
            // reply.
            if (attackerTotalFightForce[(int)chosenGateId] == -1)
            {
                totalAttackFightForceLabel.text = "?????";
            }
            if (defencerTotalFightForce[(int)chosenGateId] == -1)
            {
                totalDefenceFightForceLabel.text = "?????";
            }
            // Owned cities open on the defender tab, other cities on the attacker tab; the reply
            // lands in whichever tab is set when it arrives.
            RefreshACArmyItems(!isOurCity);
            AttackerTabPressed(!isOurCity);
        }

    }

    /// <summary>
    /// Sends the negation of getAttackData as the request's first argument;
    /// GetCityGatePreWarDataFinish handles the reply using showAttackerTab at that time.
    /// </summary>
    private void RefreshACArmyItems(bool getAttackData)
    {
        NetworkManager.GetCityGatePreWarData((!getAttackData), ChosenCityNo, (int)chosenGateId, GetCityGatePreWarDataFinish);
    }

    /// <summary>
    /// In InWar the index is whole rounds since siege start: 100 seconds after AcStartTime gives
    /// 100 / 15 = 6.67, cut to 6. Result returns 10000 so every round replays as history; a start
    /// in the future clamps to 0.
    /// </summary>
    public int ComputeAcIndex()
    {
        int index = 0;
        if (AttackCityState == AttackCityState.InWar)
        {
            index = (int)((GameSystem.GetCurrentServerTime() - AcStartTime) / WAR_ROUND_INTERVAL);
        }
        else if (AttackCityState == AttackCityState.Result)
        {
            index = 10000;
        }

        if (index < 0)
        {
            index = 0;
        }

        return index;
    }

    public void GetCityGateInWarDataFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("GetCityGateInWarDataFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // Old rows return to the pool before the new rounds are read.
            RecycleAllAttackCityProgressItems();

            // tSiegeStart arrives in milliseconds: AcStartTime keeps seconds for ComputeAcIndex,
            // while SetACStartTimeDateTime keeps milliseconds for GetLeftPreWarTime.
            AcStartTime = Convert.ToInt64(data["tSiegeStart"]) / 1000.0;
            SetACStartTimeDateTime(Convert.ToInt64(data["tSiegeStart"]));
            acPlayIndex = ComputeAcIndex();
            Debug.Log("acPlayIndex: " + acPlayIndex);

            acProgressDatas.Clear();
            showedACProgressDatas.Clear();
            var datas = data["data"] as JsonArray;
            foreach (JsonObject jo in datas)
            {
                AttackCityProgressData apsd = new AttackCityProgressData();
                apsd.roundId = Convert.ToInt32(jo["round"]);
                apsd.pkLogId = Convert.ToInt32(jo["pkLogid"]);
                apsd.attackerName = jo["atkNick"].ToString();
                apsd.defencerName = jo["defNick"].ToString();
                apsd.atkPower = Convert.ToInt32(jo["atkPower"]);
                apsd.defPower = Convert.ToInt32(jo["defPower"]);
                apsd.atkDeadCount = Convert.ToInt32(jo["atkDead"]);
                apsd.defDeadCount = Convert.ToInt32(jo["defDead"]);
                apsd.atkIsWin = Convert.ToInt32(jo["atkIsWin"]) == 1;
                acProgressDatas.Add(apsd);
            }
            acProgressTotalAtkPower = Convert.ToInt32(data["atkPowerTotal"]);
            acProgressTotalDefPower = Convert.ToInt32(data["defPowerTotal"]);
            totalDefenceFightForceLabel.text = acProgressTotalDefPower.ToString();
            totalAttackFightForceLabel.text = acProgressTotalAtkPower.ToString();

            // Passing Count, one past the last index, changes only the inner-city labels; the
            // totals stay as received.
            RefreshProgressFightForce(acProgressDatas.Count);

            // Both armies return to their start positions and the effects stop before any round
            // plays.
            defenceArmyPos.x = ARMY_INIT_POS_X;
            defenceArmy.transform.localPosition = defenceArmyPos;
            attackArmyPos.x = -ARMY_INIT_POS_X;
            attackArmy.transform.localPosition = attackArmyPos;
            ResetWarVFX();

            // Prompt choice: with rounds the prompt is blank; with none, the inner city picks its
            // text by warResult (1 gives the no-defender text), and a gate checks for no attacker
            // power before no defender power.
            if (acProgressDatas.Count > 0)
            {
                battleFieldPrompt.text = string.Empty;
            }
            else if (chosenGateId == GateId.InnerCity)
            {
                if (CitySummary.Instance.warResult == 1)
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_no_defencer_inner_city");
                }
                else
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_no_attacker_inner_city");
                }
            }
            else if (acProgressTotalAtkPower <= 0)
            {
                battleFieldPrompt.text = TextManager.GetText("ac_no_attacker_gate");
            }
            else if (acProgressTotalDefPower <= 0)
            {
                battleFieldPrompt.text = TextManager.GetText("ac_no_defencer_gate");
            }

            // The log shows entries up to acPlayIndex, matching the rounds treated as history.
            CitySummary.Instance.RefreshLogs(acPlayIndex);
        }
    }

    /// <summary>
    /// Needs at least one round (Update checks). Round id minus one is the index at which a round
    /// starts: a first round id of 3 waits while acPlayIndex is below 2 and starts at 2.
    /// </summary>
    private void CheckWarProgressStart()
    {
        if (acProgressDatas[0].roundId - 1 > acPlayIndex)
        {
            if (chosenGateId == GateId.InnerCity)
            {
                battleFieldPrompt.text = TextManager.GetText("ac_inner_city_not_battle");
            }
        }
        else
        {
            progressStarted = true;
            defenceArmy.SetActive(true);
            attackArmy.SetActive(true);
            warRoundTimer = WAR_ROUND_INTERVAL;
            isFirstBattle = true;

            if (AttackCityState == AttackCityState.InWar || AttackCityState == AttackCityState.Result)
            {
                // Rounds before acPlayIndex appear at once as finished rows, then the current
                // round plays, or the final prompt shows when all are past.
                ShowHistoryWarProgressArmy();
                if (acPlayIndex < acProgressDatas.Count)
                {
                    ShowNextWarProgressArmy();
                }
                else
                {
                    RefreshBattleFieldPrompt();
                }
            }
        }
    }

    /// <summary>
    /// Needs at least one round. When the last round id equals CitySummary.totalPKRound, warResult
    /// picks the text; otherwise the last round's atkIsWin does, and the inner city has its own
    /// texts in both cases.
    /// </summary>
    private void RefreshBattleFieldPrompt()
    {
        if (acProgressDatas[acProgressDatas.Count - 1].roundId == CitySummary.Instance.totalPKRound)
        {
            if (CitySummary.Instance.warResult == 1)
            {
                if (chosenGateId == GateId.InnerCity)
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_all_defencer_dead");
                }
                else
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_gate_retreat_both");
                }
            }
            else
            {
                if (chosenGateId == GateId.InnerCity)
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_all_attacker_dead");
                }
                else
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_gate_stand");
                }
            }
        }
        else
        {
            if (acProgressDatas[acProgressDatas.Count - 1].atkIsWin)
            {
                if (chosenGateId == GateId.InnerCity)
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_all_defencer_dead");
                }
                else
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_gate_lose");
                }
            }
            else
            {
                if (chosenGateId == GateId.InnerCity)
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_all_attacker_dead");
                }
                else
                {
                    battleFieldPrompt.text = TextManager.GetText("ac_gate_stand");
                }
            }
        }
    }

    public void ShowNextWarProgressResult()
    {
        if (acPlayIndex < acProgressDatas.Count)
        {
            // Flags the round's data for a result, then asks every used row to show its result.
            acProgressDatas[acPlayIndex].needShowResult = true;
            for (int i = 0; i < usedAttackProgressItemList.Count; i++)
            {
                usedAttackProgressItemList[i].ShowResult();
            }

            // Subtracts the losing side's power for this round before the index moves on.
            RefreshProgressFightForce(acPlayIndex);
            // The log advances to include the round just resolved.
            CitySummary.Instance.RefreshLogs(acPlayIndex + 1);

            acPlayIndex++;
            if (acPlayIndex < acProgressDatas.Count)
            {
                warRoundTimer = WAR_ROUND_INTERVAL;
                ShowNextWarProgressArmy();
            }
            else
            {
                // When the last round reached totalPKRound both armies leave; otherwise only the
                // loser of the final round hides, which is the defender when the attacker won it.
                bool reachedLastRound = acProgressDatas[acProgressDatas.Count - 1].roundId == CitySummary.Instance.totalPKRound;
                if (reachedLastRound)
                {
                    defenceArmy.SetActive(false);
                    attackArmy.SetActive(false);
                }
                else
                {
                    bool winnerIsAttackerUltimately = acProgressDatas[acPlayIndex - 1].atkIsWin;
                    if (winnerIsAttackerUltimately)
                    {
                        defenceArmy.SetActive(false);
                    }
                    else
                    {
                        attackArmy.SetActive(false);
                    }
                }
                ResetWarVFX();

                RefreshBattleFieldPrompt();
            }
        }
    }

    private void ShowNextWarProgressArmy()
    {
        if (acPlayIndex < acProgressDatas.Count)
        {
            if (isFirstBattle)
            {
                isFirstBattle = false;
                // The first round dresses both sides with a random soldier id from
                // RandomTool.IntRange(2001, 2005).
                int soldierId = RandomTool.IntRange(2001, 2005);
                InitArmy(true, (SoldierId)soldierId);
                soldierId = RandomTool.IntRange(2001, 2005);
                InitArmy(false, (SoldierId)soldierId);
            }
            else
            {
                // InitArmy's first parameter selects the defender side, so an attacker win
                // redresses the defender and sends it back to +450, and a defender win redresses
                // the attacker.
                bool attackWin = acProgressDatas[acPlayIndex - 1].atkIsWin;
                int soldierId = RandomTool.IntRange(2001, 2005);
                InitArmy(attackWin, (SoldierId)soldierId);
            }
            SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_battle1_2);
            // A second sound follows one second later through a coroutine, skipped if the page was
            // hidden meanwhile.
            CoroutineTool.DoCoroutine(PlayBattleSoundDelay(), null);

            hasShowRoundItem = false;
        }
    }

    private IEnumerator PlayBattleSoundDelay()
    {
        yield return new WaitForSeconds (1);
        if (IsVisible)
        {
            SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_battle1_3);
        }
    }

    private void ShowHistoryWarProgressArmy()
    {
        // Resets the list and scroll first so history rows start from the top.
        attackProgressWrapcontent.SortBasedOnScrollMovement();
        attackProgressScrollView.ResetPosition();
        for (int i = 0; i < acPlayIndex; i++)
        {
            if (i < acProgressDatas.Count)
            {
                ShowNextWarProgressItem(i, true);   
            }
        }
    }

    /// <summary>
    /// Adds the round's data to the shown list and rebuilds the rows. History rows (showResult
    /// true) also subtract the round's losing power at once; live rows scroll instead.
    /// </summary>
    private void ShowNextWarProgressItem(int index, bool showResult = false)
    {
        AttackCityProgressData atkProgress = acProgressDatas[index];
        atkProgress.needShowResult = showResult;
        showedACProgressDatas.Add(atkProgress);
        if (showResult)
        {
            RefreshProgressFightForce(index);
        }
        else if (showedACProgressDatas.Count > Max_AttackProgress_Count - 2)
        {
            // After the ninth live row, the list springs to y = −15 + (count − 9) × itemSize at
            // strength 13; with itemSize 40 the eleventh row gives −15 + 2 × 40 = 65.
            SpringPanel.Begin(attackProgressScrollView.gameObject, new Vector3(0, -15 + (showedACProgressDatas.Count - 9) * attackProgressWrapcontent.itemSize, 0), 13);
            needWrapContent = true;
        }

        hasShowRoundItem = true;
        RefreshAttackProgressList();
    }

    private void RefreshAttackProgressList()
    {
        // Row objects match the shown rounds up to 11: 3 rounds need 3 rows, 20 rounds still 11.
        // Missing rows come from the pool or the prefab, extra rows go back.
        int listCount = showedACProgressDatas.Count < Max_AttackProgress_Count ? showedACProgressDatas.Count : Max_AttackProgress_Count;
        int showListCount = listCount - usedAttackProgressItemList.Count;
        if (showListCount >= 0)
        {
            for (int j = 0; j < showListCount; j++)
            {
                AddAttackProgressItem();
            }
        }
        else
        {
            for (int j = 0; j < -showListCount; j++)
            {
                RecycleAttackProgressItem();
            }
        }
        // Real indices run from −(count − 1) to 0, so 3 shown rounds span −2 to 0.
        attackProgressWrapcontent.minIndex = -(showedACProgressDatas.Count - 1);
        attackProgressWrapcontent.maxIndex = 0;

        attackProgressWrapcontent.SortBaseOnScrollMovementAppropriately();
    }

    private void AddAttackProgressItem()
    {
        AttackCityProgressItem progressItem = null;
        if (recycledAttackProgressItemQueue.Count > 0)
        {
            progressItem = recycledAttackProgressItemQueue.Dequeue();
            progressItem.transform.parent = attackProgressList.transform;
            usedAttackProgressItemList.Add(progressItem);
        }
        else
        {
            GameObject item = NGUITools.AddChild(attackProgressList.gameObject, attackCityProgressItemPrefab);
            progressItem = item.GetComponent<AttackCityProgressItem>();
            usedAttackProgressItemList.Add(progressItem);
        }
    }

    private void RecycleAttackProgressItem()
    {
        if (usedAttackProgressItemList.Count > 0)
        {
            // Takes the first row in the used list; the wrap content refills the remaining rows.
            AttackCityProgressItem progressItem = usedAttackProgressItemList[0];
            progressItem.transform.parent = recycle;
            usedAttackProgressItemList.Remove(progressItem);
            recycledAttackProgressItemQueue.Enqueue(progressItem);
        }
    }

    void InitializeAttackProgressItem(GameObject itemObj, int wrapIndex, int realIndex)
    {
        // Negates realIndex to find the data: realIndex −2 shows showedACProgressDatas[2]; indices
        // outside the shown list leave the row as it is.
        if (-realIndex >= 0 && -realIndex < showedACProgressDatas.Count)
        {
            AttackCityProgressItem item = itemObj.GetComponent<AttackCityProgressItem>();
            item.SetAttackCityData(showedACProgressDatas[-realIndex]);
            attackProgressScrollView.InvalidateBounds();
        }
    }


    private void RefreshProgressFightForce(int index)
    {
        // The inner city always shows "?????". For gates, a round the attacker won lowers the
        // defence total by its defPower: 5000 − 1200 = 3800; a loss lowers the attack total
        // instead, both clamped at 0.
        if (chosenGateId == GateId.InnerCity)
        {
            totalAttackFightForceLabel.text = "?????";
            totalDefenceFightForceLabel.text = "?????";
        }
        else if (index < acProgressDatas.Count)
        {
            if (acProgressDatas[index].atkIsWin)
            {
                acProgressTotalDefPower -= acProgressDatas[index].defPower;
                if (acProgressTotalDefPower < 0)
                {
                    acProgressTotalDefPower = 0;
                }
                totalDefenceFightForceLabel.text = acProgressTotalDefPower.ToString();
            }
            else
            {
                acProgressTotalAtkPower -= acProgressDatas[index].atkPower;
                if (acProgressTotalAtkPower < 0)
                {
                    acProgressTotalAtkPower = 0;
                }
                totalAttackFightForceLabel.text = acProgressTotalAtkPower.ToString();
            }
        }
    }

    public void ButtonHeroGroupOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        UISystem.Instance.heroGroupUI.EnterMeFromAttackCityPage();
    }

    public void CityGateOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // The gate comes from the clicked object's Tag intValue cast to GateId.
        chosenGateId = (GateId)obj.GetComponent<Tag>().intValue;
        // Before the war, the inner city of a city the family does not own is refused with a
        // dialog.
        if (attackCityState != AttackCityState.InWar && attackCityState != AttackCityState.Result && chosenGateId == GateId.InnerCity && !isOurCity)
        {
            UISystem.ShowDialog(TextManager.GetText("ac_only_attack_gate"), String.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
        else
        {
            ShowArmysPage();
        }
    }

    public void DeclareWarOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_battle1_1);
        // Declaring needs the city to be in Player.OpendACCityId and the declareWar family
        // permission; each failing check shows its own dialog.
        if (Player.OpendACCityId.Contains(ChosenCityNo))
        {
            if (UISystem.Instance.familyUI.CheckHasPermission(FamilyPermission.declareWar))
            {
                UISystem.ShowDialog(String.Format(TextManager.GetText("ac_confirm_declare"), cityNameLabel.text), String.Empty, ConfirmStyle.YesNo, XiaoChanStyle.normal, DeclareConfirmCallback);
            }
            else 
            {
                UISystem.ShowDialog(TextManager.GetText("only_family_owner_can_declare"), String.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
            }
        }
        else
        {
            UISystem.ShowDialog(TextManager.GetText("ac_this_city_not_open_ac"), String.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
    }

    private void DeclareConfirmCallback(bool result)
    {
        if (result)
        {
            NetworkManager.AcDeclareWar(ChosenCityNo, isOurCity, AcDeclareWarFinish);
        }
    }

    public void AcDeclareWarFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("AcDeclareWarFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // The new entry is appended locally and the labels redrawn, without fetching the city
            // summary again.
            DeclareWarFamily dwf = new DeclareWarFamily();
            dwf.serverId = Player.ServerId;
            dwf.familyId = Player.FamilyId;
            if (Player.Family != null)
            {
                dwf.familyName = Player.Family.Name;
            }
            CitySummary.Instance.declareFamilys.Add(dwf);
            RefreshDeclareWarFamilys();

            if (Player.Family != null)
            {
                // Setting DeclareWarCityId lets the send-troops check pass for this city.
                Player.Family.DeclareWarCityId = ChosenCityNo;
            }

            buttonDeclareWar.SetActive(false);
            UISystem.ShowDialog(String.Format(TextManager.GetText("ac_declare_war_success"), cityNameLabel.text), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
    }

    private void RefreshButtonDeclareWar()
    {
        // The button shows only in DeclareAndSendArmy for a player with declareWar permission, and
        // hides again if the family already declared on a city or owns this one.
        if (AttackCityState == AttackCityState.DeclareAndSendArmy && UISystem.Instance.familyUI.CheckHasPermission(FamilyPermission.declareWar))
        {
            buttonDeclareWar.SetActive(true);
            if (Player.Family != null)
            {
                if (Player.Family.DeclareWarCityId != 0 || Player.Family.OwnCityList.Contains(ChosenCityNo))
                {
                    buttonDeclareWar.SetActive(false);
                }
            }
        }
        else
        {
            buttonDeclareWar.SetActive(false);
        }
    }

    public void RefreshDeclareWarFamilys()
    {
        string str1 = string.Empty;
        string str2 = string.Empty;
        int index = 0;
        // Families alternate between two columns: with three families the first label gets the
        // first and third, the second label the second.
        foreach (DeclareWarFamily data in CitySummary.Instance.declareFamilys)
        {
            if (index % 2 == 0)
            {
                str1 = string.Format("{0}{1}\n", str1, String.Format("{0}{1} {2}", data.serverId, TextManager.GetText("server_short"), data.familyName));
            }
            else
            {
                str2 = string.Format("{0}{1}\n", str2, String.Format("{0}{1} {2}", data.serverId, TextManager.GetText("server_short"), data.familyName));
            }
            index++;
        }
        if (index > 0)
        {
            declareWarFamilysLabel1.text = str1;
            declareWarFamilysLabel2.text = str2;
        }
        else
        {
            declareWarFamilysLabel1.text = TextManager.GetText("no_declare_war_family");
            declareWarFamilysLabel2.text = string.Empty;
        }

        declareWarFamilysScrollView.contentPivot = UIWidget.Pivot.Top;
        declareWarFamilysScrollView.ResetPosition();
    }

    public void CloseOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // The page stack is popped down to this page, flags are parked, then the page hides with
        // the restores in SetPageVisible.
        UISystem.PopPageStopAt(this);
        ResetFlags();
        SetPageVisible(false);
    }

    public void HelpOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        UISystem.ShowHelpTipDialog(LocalizationTool.GetText("help_tip_attack_city"), LocalizationTool.GetText("help_title_attack_city"));
    }

    /// <summary>
    /// Only sets tab state and list visibility; fetching is left to the callers.
    /// </summary>
    public void AttackerTabPressed(bool attackPressed)
    {
        attackTab.Press = attackPressed;
        defenceTab.Press = !attackPressed;
        showAttackerTab = attackPressed;
        preAttackers.SetActive(attackPressed);
        preDefencers.SetActive(!attackPressed);
    }

    public void AttackerTabOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        ShowAdjustArmyPosSaveDialog(false);

        bool isInWarOrResult = (AttackCityState == AttackCityState.InWar || AttackCityState == AttackCityState.Result);
        if (!isInWarOrResult)
        {
            // Fetches only when switching from the defender tab, and only before the war; during
            // war or result the tabs do not change.
            if (!showAttackerTab)
            {
                RefreshACArmyItems(true);
            }
            AttackerTabPressed(true);
            RefreshArmyPageFightForce();
            troopCountLabel.text = string.Format("{0}/{1}", attackArmyItems.Count, Constant.AC_GATE_ATTACK_TROOP_COUNT_MAX);
        }
    }

    public void DefencerTabOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        ShowAdjustArmyPosSaveDialog(false);
        bool isInWarOrResult = (AttackCityState == AttackCityState.InWar || AttackCityState == AttackCityState.Result);
        if (!isInWarOrResult)
        {
            // The defender list opens only for a city the family owns; others get a dialog.
            if (isOurCity)
            {
                if (showAttackerTab)
                {
                    RefreshACArmyItems(false);
                }
                AttackerTabPressed(false);
                RefreshArmyPageFightForce();
                troopCountLabel.text = string.Format("{0}/{1}", defenceArmyItems.Count, Constant.AC_GATE_DEFENCE_TROOP_COUNT_MAX);
            }
            else
            {
                UISystem.ShowDialog(TextManager.GetText("only_own_family_can_see"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
            }

        }
    }

    /// <summary>
    /// Gate ids below InnerCity index the per-gate totals. The defence total is shown only for the
    /// player's own city, and -1 leaves the previous label text in place.
    /// </summary>
    private void RefreshArmyPageFightForce()
    {
        if (chosenGateId < GateId.InnerCity)
        {
            if (attackerTotalFightForce[(int)chosenGateId] != -1)
            {
                totalAttackFightForceLabel.text = attackerTotalFightForce[(int)chosenGateId].ToString();
            }
            if (isOurCity)
            {
                if (defencerTotalFightForce[(int)chosenGateId] != -1)
                {
                    totalDefenceFightForceLabel.text = defencerTotalFightForce[(int)chosenGateId].ToString();
                }
            }
            else
            {
                totalDefenceFightForceLabel.text = "?????";
            }
        }
        else
        {
            totalAttackFightForceLabel.text = "?????";
            totalDefenceFightForceLabel.text = "?????";
        }
    }

    public void ArmysPageArrangeTroopsButtonOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // Without a family a dialog shows instead of the lineup editor.
        if (Player.Family != null)
        {
            ArmyPageSwitchRegionToSendArmy(true);
        }
        else
        {
            UISystem.ShowDialog(TextManager.GetText("ac_no_family_no_attack"), String.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
    }

    public void RecallArmyPageRecallButtonOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        NetworkManager.AcRecallTroop(ChosenCityNo, AcRecallTroopFinish);
    }

    void AcRecallTroopFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("AcRecallTroopFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            var armyList = data["armys"] as JsonArray;
            foreach (JsonObject army in armyList)
            {
                // Recalled soldiers return to each soldier's PopulationCount by sid.
                GameSystem.Soldiers[(SoldierId)Convert.ToInt32(army["sid"])].PopulationCount += Convert.ToInt32(army["num"]);
            }

            var heroIdList = data["heros"] as JsonArray;
            for (int i = 0; i < heroIdList.Count; i++)
            {
                GameSystem.MyAttackCityStorage.RemoveHero(GameSystem.Heros[(HeroId)Convert.ToInt32(heroIdList[i])]);
            }

            RemoveAllAttackCityArmyItems();
            troopDetailPage.SetActive(false);
            ShowRecallArmyPage(false);
            buttonRecallArmy.SetActive(false);
            UISystem.ShowDialog(TextManager.GetText("ac_troop_recalled"), String.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
    }

    public void ArmysPageForceFightButtonOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // Needs at least one ForceOrder resource before asking for confirmation.
        if (GameSystem.Resources[ResourceId.ForceOrder].ResourceCount > 0)
        {
            UISystem.ShowDialog(TextManager.GetText("ac_force_fight_prompt"), string.Empty, ConfirmStyle.YesNo, XiaoChanStyle.normal, ForceFightConfirm);
        }
        else
        {
            UISystem.ShowDialog(TextManager.GetText("ac_force_fight_need_res"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
    }

    private void ForceFightConfirm(bool result)
    {
        if (result)
        {
            // Keeps whichever attacker row the enumeration yields last; with no attacker rows a
            // dialog shows and no request is sent.
            AttackCityArmyItem choosenArmyItem = null;
            foreach (AttackCityArmyItem item in attackArmyItems.Values)
            {
                choosenArmyItem = item;
            }
            if (choosenArmyItem != null)
            {
                NetworkManager.AttackCityForceFight(choosenArmyItem.TroopId, choosenArmyItem.PeerUid, myPreSendTroopFightForce, choosenArmyItem.PlayerName, AttackCityForceFightFinish);
            }
            else
            {
                UISystem.ShowDialog(TextManager.GetText("ac_no_last_pos"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
            }
        }
    }

    public void ArmysPageSendTroopsButtonOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // Checks run in order: family, CheckHasArmy, a declaration on this city or ownership, then
        // the inner-city rule for non-owners. When CheckHasArmy is false this method shows nothing
        // itself.
        if (Player.Family == null)
        {
            UISystem.ShowDialog(TextManager.GetText("ac_no_family_no_attack"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
        else if (GameSystem.Instance.CheckHasArmy())
        {
            bool ownCity = false;
            if (Player.Family.OwnCityList.Contains(ChosenCityNo))
            {
                ownCity = true;
            }
            if (Player.Family.DeclareWarCityId == ChosenCityNo || ownCity)
            {
                if (chosenGateId == GateId.InnerCity && !ownCity)
                {
                    UISystem.ShowDialog(TextManager.GetText("ac_only_attack_gate"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
                }
                else
                {
                    UISystem.ShowDialog(TextManager.GetText("attack_city_send_army_prompt"), string.Empty, ConfirmStyle.YesNo, XiaoChanStyle.normal, SendTroopsConfirmCallback);
                }
            }
            else
            {
                UISystem.ShowDialog(TextManager.GetText("ac_no_declare_no_attack"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
            }

        }
    }

    /// <summary>
    /// Compares every pair of lineup entries and reports true when two different soldiers share a
    /// position, as in {A:1, B:2, C:1}.
    /// </summary>
    private bool CheckDataArmyPosIfRepeat(Dictionary<SoldierId, int> tempPKSoldiers)
    {
        foreach (KeyValuePair<SoldierId, int> preEntry in tempPKSoldiers)
        {
            foreach (KeyValuePair<SoldierId, int> entry in tempPKSoldiers)
            {
                if (preEntry.Key != entry.Key && preEntry.Value == entry.Value)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the position numbers shown on the rows: two visible labels with the same non-zero
    /// number count as a clash; soldiers without a row are skipped.
    /// </summary>
    private bool CheckPageACArmyPosIfRepeat(Dictionary<SoldierId, Soldier> tempSoldiers)
    {
        foreach (KeyValuePair<SoldierId, Soldier> preEntry in tempSoldiers)
        {
            if (preEntry.Value == null || preEntry.Value.AttackCityPreparedSoldierStorage.ArmyGroupItem == null)
            {
                continue;
            }
            foreach (KeyValuePair<SoldierId, Soldier> entry in tempSoldiers)
            {
                if (entry.Value == null || entry.Value.AttackCityPreparedSoldierStorage.ArmyGroupItem == null)
                {
                    continue;
                }
                if (preEntry.Key != entry.Key)
                {
                    if(preEntry.Value.AttackCityPreparedSoldierStorage.ArmyGroupItem.numLabel.gameObject.activeSelf 
                        && entry.Value.AttackCityPreparedSoldierStorage.ArmyGroupItem.numLabel.gameObject.activeSelf)
                    {
                        // Convert.ToInt32 throws FormatException when a visible label text is not
                        // a number.
                        int preEntryNum = Convert.ToInt32(preEntry.Value.AttackCityPreparedSoldierStorage.ArmyGroupItem.NumLabel);
                        int entryNum = Convert.ToInt32(entry.Value.AttackCityPreparedSoldierStorage.ArmyGroupItem.NumLabel);

                        if (preEntryNum == entryNum && preEntryNum != 0)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public void SendTroopsConfirmCallback(bool result)
    {
        if (result)
        {
            // A clash in data or on screen wipes the positions and the working lineup and shows an
            // error instead of sending.
            if (CheckDataArmyPosIfRepeat(GameSystem.NewPkSoldiers) || CheckPageACArmyPosIfRepeat(GameSystem.Soldiers))
            {
                ClearArmyBattlePos();
                GameSystem.NewPkSoldiers.Clear();
                UISystem.ShowDialog(TextManager.GetText("army_pos_error"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
            }
            else
            {
                // The first send passes 0 marching tokens; the 501 reply path resends with a token
                // count.
                NetworkManager.ACSendTroop(ChosenCityNo, (int)chosenGateId, isOurCity, myPreSendTroopFightForce, 0, ACSendTroopFinish);
            }
        }
    }

    private void AttackCityForceFightFinish(JsonObject data, JsonObject msg)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("AttackCityForceFightFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // A non-OK code reopens the army page instead.
            JsonObject battleInfo = data["battleInfo"] as JsonObject;
            JsonObject reward = data["reward"] as JsonObject;
            battleInfo["code"] = code;
            JsonArray ressArray = new JsonArray();
            // Reward type, id and num are parallel arrays: index i of each becomes one "ress"
            // entry with keys type, rid and num, so two types give two entries.
            JsonArray typeArray = reward["type"] as JsonArray;
            JsonArray idArray = reward["id"] as JsonArray;
            JsonArray numArray = reward["num"] as JsonArray;
            // The ForceOrder count is set from the reply's forceOrderNum.
            GameSystem.Resources[ResourceId.ForceOrder].SetCount(Convert.ToInt32(data["forceOrderNum"]));
            for (int i = 0; i < typeArray.Count; i++)
            {
                JsonObject ressData = new JsonObject();
                ressData["type"] = typeArray[i];
                ressData["rid"] = idArray[i];
                ressData["num"] = numArray[i];
                ressArray.Add(ressData);
            }
            battleInfo["ress"] = ressArray;
            BattleManager.iAmAttacker = false;
            UISystem.Instance.attackCityUI.ShowPKLog = true;
            BattleManager.iAmAttacker = true;
            UISystem.Instance.preBattleUI.BattleType = BattleType.PreAttackCity;
            UISystem.Instance.preBattleUI.PreAttackCityTarget = Convert.ToString(msg["defName"]);
            UISystem.Instance.preBattleUI.FightCallback(battleInfo);
            UISystem.Instance.battleUI.SetPageVisible(true);

            // Troops now committed leave the player's population and their prepared heroes are
            // cleared.
            foreach (KeyValuePair<SoldierId, int> entry in GameSystem.NewPkSoldiers)
            {
                GameSystem.Soldiers[entry.Key].PopulationCount -= GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.PopulationCount;
                GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.SetHerosToList(new List<Hero>());
            }

            JsonArray acTroopArray = data["acTroop"] as JsonArray;
            for (int j = 0; j < acTroopArray.Count; j++)
            {
                JsonObject troop = acTroopArray[j] as JsonObject;
                JsonArray heroArray = troop["heros"] as JsonArray;
                for (int k = 0; k < heroArray.Count; k++)
                {
                    JsonObject hero = heroArray[k] as JsonObject;
                    // Heroes in the committed troops are recorded in MyAttackCityStorage.
                    GameSystem.MyAttackCityStorage.AddHero(GameSystem.Heros[(HeroId)Convert.ToInt32(hero["hid"])]);
                }
            }

            int troopId = Convert.ToInt32(data["wintroopid"]);
            // The winning troop's force is computed locally with the attacker role and reported
            // back through UpdatePreFightWinnerForce.
            List<Soldier> soldiers = GameSystem.ConstructSolderList(data["wintroop"] as JsonArray, (int)DataConst.ACROLE.ATTACK);
            int fightForce = GameSystem.CalculateArmyFightingForce(soldiers, (int)DataConst.ACROLE.ATTACK);
            NetworkManager.UpdatePreFightWinnerForce(troopId, fightForce, UpdatePreFightWinnerForceCallback);
        }
        else
        {
            ShowArmysPage();
        }
    }

    private void UpdatePreFightWinnerForceCallback(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("UpdatePreFightWinnerForceCallback --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // Reloads the gate view, then requests the city summary for the chosen city.
            ShowArmysPage();
            if (Player.Family != null)
            {
                NetworkManager.GetCitySummery(UISystem.Instance.attackCityUI.ChosenCityNo, Player.Family.OwnCityList.Contains(UISystem.Instance.attackCityUI.ChosenCityNo), CitySummary.GetCitySummeryFinish, 0, 1);
            }

        }
    }

    private void ACSendTroopFinish(JsonObject data, JsonObject msg)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("ACSendTroopFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // As in the force-fight path, sent troops leave the population and their prepared
            // heroes are cleared.
            foreach (KeyValuePair<SoldierId, int> entry in GameSystem.NewPkSoldiers)
            {
                GameSystem.Soldiers[entry.Key].PopulationCount -= GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.PopulationCount;
                GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.SetHerosToList(new List<Hero>());
            }

            var acTroopArray = data["acTroop"] as JsonArray;
            for (int i = 0; i < acTroopArray.Count; i++)
            {
                JsonObject troop = acTroopArray[i] as JsonObject;
                var heroArray = troop["heros"] as JsonArray;
                for (int j = 0; j < heroArray.Count; j++)
                {
                    JsonObject hero = heroArray[j] as JsonObject;
                    GameSystem.MyAttackCityStorage.AddHero(GameSystem.Heros[(HeroId)Convert.ToInt32(hero["hid"])]);
                }
            }

            // Marching token count is replaced by the server's userMarchToken.
            GameSystem.Props[PropId.MovingAccelerationProp].PropCount = Convert.ToInt32(data["userMarchToken"]);

            UpdateTotalFightingPower();
            UISystem.ShowDialog(TextManager.GetText("send_troop_success"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal, AfterSendTroopConfirmCallback);
        }
        else if (code == 501)
        {
            // Tokens needed are tNeedMore divided by the prop Value scaled by 1000, truncated,
            // plus one: 7,200,000 with a Value of 3600 gives 2 + 1 = 3.
            long tNeedMore = Convert.ToInt32(data["tNeedMore"]);
            PropData propData = DataManager.GetPropData((int)PropId.MovingAccelerationProp);
            needMarchTokenCount = (int)(tNeedMore / (propData.Value * 1000)) + 1;
            // With enough tokens the player is asked to spend them; otherwise a dialog states the
            // need and the count resets.
            if (needMarchTokenCount <= GameSystem.Props[PropId.MovingAccelerationProp].PropCount)
            {
                UISystem.ShowDialog(String.Format(TextManager.GetText("ac_need_march_token"), needMarchTokenCount), string.Empty, ConfirmStyle.YesNo, XiaoChanStyle.normal, 
                    ConfirmCallbackNeedMarchToken);  
            }
            else
            {
                UISystem.ShowDialog(String.Format(TextManager.GetText("ac_march_token_not_enough"), needMarchTokenCount), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal); 
                needMarchTokenCount = 0;
            }
        }
    }

    private void ConfirmCallbackNeedMarchToken(bool result)
    {
        if (result)
        {
            // Repeats the position clash check, since the lineup may have changed while the prompt
            // was open.
            if (CheckDataArmyPosIfRepeat(GameSystem.NewPkSoldiers) || CheckPageACArmyPosIfRepeat(GameSystem.Soldiers))
            {
                ClearArmyBattlePos();
                GameSystem.NewPkSoldiers.Clear();
                UISystem.ShowDialog(TextManager.GetText("army_pos_error"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
            }
            else
            {
                NetworkManager.ACSendTroop(ChosenCityNo, (int)chosenGateId, isOurCity, myPreSendTroopFightForce, needMarchTokenCount, ACSendTroopFinish);
                needMarchTokenCount = 0;
            }
        }
    }

    /// <summary>
    /// Set only by AfterSendTroopConfirmCallback so the next close reloads the default tab instead
    /// of the current one.
    /// </summary>
    bool isAfterSendToCloseSendRegion = false;

    private void AfterSendTroopConfirmCallback(bool result)
    {
        isAfterSendToCloseSendRegion = true;
        ArmysPageCloseOnClick(null);
    }

    public void ArmysPageCloseOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // Two levels: from the lineup editor it returns to the gate view and refreshes the troops
        // and city summary; from the gate view it returns to the city page.
        if (sendArmyRegion.activeSelf)
        {
            // An open save dialog is treated as a cancel, restoring the saved lineup.
            if (UISystem.Instance.saveDialog.IsVisible)
            {
                UISystem.Instance.saveDialog.Show(false);
                CancelSaveDialog();
            }
            ArmyPageSwitchRegionToSendArmy(false);
            if (isAfterSendToCloseSendRegion)
            {
                isAfterSendToCloseSendRegion = false;
                RefreshACArmyItems(!isOurCity);
                AttackerTabPressed(!isOurCity);
            }
            else
            {
                RefreshACArmyItems(showAttackerTab);
            }
            
            if (Player.Family != null)
            {
                NetworkManager.GetCitySummery(ChosenCityNo, Player.Family.OwnCityList.Contains(ChosenCityNo), CitySummary.GetCitySummeryFinish, 0, 0);
            }
        }
        else
        {
            cityPage.SetActive(true);
            iconContainer.SetActive(true);
            armysPage.SetActive(false);
            pageBottom.SetActive(false);
            armyPageTroopsBar.SetActive(false);
            armyPageSendTroopsBar.SetActive(false);
            ShowAdjustArmyPosSaveDialog(false);
            ResetWarVFX();
        }
    }

    public void ArmysPageHelpOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        if (sendArmyRegion.activeSelf)
        {
            UISystem.ShowHelpTipDialog(LocalizationTool.GetText("help_tip_ac_set_armys"), LocalizationTool.GetText("help_title_ac_set_armys"));
        }
        else
        {
            UISystem.ShowHelpTipDialog(LocalizationTool.GetText("help_tip_ac_gate_armys"), LocalizationTool.GetText("help_title_ac_gate_armys"));
        }
    }

    public void RecallArmysPageCloseOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        ShowRecallArmyPage(false);
    }

    public void RecallArmysPageHelpOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        UISystem.ShowHelpTipDialog(LocalizationTool.GetText("help_tip_recall"), LocalizationTool.GetText("help_title_recall"));
    }


    public void InitSendArmyInfo()
    {
        armyGroupItemPrefab = Resources.Load("Prefab/ArmyGroupItem") as GameObject;

        // Adds a row per soldier whose unlock level is at or below the city level; soldiers with
        // no unlock entry get no row.
        foreach (KeyValuePair<SoldierId, Soldier> entry in GameSystem.Soldiers)
        {
            if (!GameSystem.soldierUnlockTable.ContainsKey(entry.Key) || GameSystem.soldierUnlockTable[entry.Key] > City.CityLevel)
            {
                continue;
            }
            AddArmyGroupItemToTable(preSendArmyList.gameObject, entry.Value);
        }
        preSendArmyList.Reposition();

        UpdateTotalFightingPower();
        // New soldiers are added as the city levels up.
        City.Instance.Event_LevelChanged += CityLevelChanged;
    }

    public ArmyGroupItem AddArmyGroupItemToTable(GameObject parentObj, Soldier whichSoldier)
    {
        GameObject groupItemObject = NGUITools.AddChild(parentObj, armyGroupItemPrefab);
        // The object name is prefixed with the numeric soldier id and an underscore.
        groupItemObject.name = Convert.ToInt32(whichSoldier.Id).ToString() + "_" + groupItemObject.name;
        ArmyGroupItem groupItem = groupItemObject.GetComponent<ArmyGroupItem>();
        groupItem.Reset(whichSoldier, (int)DataConst.OPTYPE.ACTROOP);
        // Links the soldier's prepared storage back to its row; the position and clash checks
        // reach the row through it.
        whichSoldier.AttackCityPreparedSoldierStorage.ArmyGroupItem = groupItem;

        // Any change in power, selection or heroes recomputes the total power label.
        groupItem.SoldierStorage.Event_FightingPower_Changed += UpdateTotalFightingPower;
        groupItem.SoldierStorage.Event_IsSelected_Changed += UpdateTotalFightingPower;
        groupItem.SoldierStorage.Event_Heros_Changed += UpdateTotalFightingPower;

        groupItem.UpdateAll();
        return groupItem;
    }

    public void AddNewArmyGroupItemForLevel(int level)
    {
        // Only soldiers whose unlock level equals level exactly are added, and soldiers that
        // already have a row are skipped.
        foreach (KeyValuePair<SoldierId, int> entry in GameSystem.soldierUnlockTable)
        {
            if (entry.Value == level)
            {
                if (GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.ArmyGroupItem == null)
                {
                    AddArmyGroupItemToTable(preSendArmyList.gameObject, GameSystem.Soldiers[entry.Key]);
                }
            }
        }
        preSendArmyList.Reposition();
    }

    public void CityLevelChanged()
    {
        AddNewArmyGroupItemForCurrentLevel();
    }

    public void AddNewArmyGroupItemForCurrentLevel()
    {
        AddNewArmyGroupItemForLevel(City.CityLevel);
        // repositionNow asks the table to lay out again.
        preSendArmyList.repositionNow = true;
    }

    public void UpdateTotalFightingPower()
    {
        // Starts from 0 each call and sums the prepared FightingPower of every soldier in the
        // working lineup.
        myPreSendTroopFightForce = 0;
        foreach (KeyValuePair<SoldierId, int> entry in GameSystem.NewPkSoldiers)
        {
            myPreSendTroopFightForce += GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.FightingPower;
        }
        totalFightForceLabel.text = myPreSendTroopFightForce.ToString();
    }

    public void UpdateTotalFightingPower(Hero whichHero)
    {
        UpdateTotalFightingPower();
    }

    public bool CheckPKArmyChanged()
    {
        // The working lineup counts as changed when sizes differ or any soldier is missing from
        // the saved one or holds another position.
        if (GameSystem.NewPkSoldiers.Count != GameSystem.attackCityPkSoldiers.Count)
        {
            return true;
        }

        foreach (KeyValuePair<SoldierId, int> entry in GameSystem.NewPkSoldiers)
        {
            if (!GameSystem.attackCityPkSoldiers.ContainsKey(entry.Key) || GameSystem.attackCityPkSoldiers[entry.Key] != GameSystem.NewPkSoldiers[entry.Key])
            {
                return true;
            }
        }
        return false;
    }

    public void UpdateSaveDialogStateForPkArmys()
    {
        if (CheckPKArmyChanged())
        {
            // Unsaved changes show the save dialog with ConfirmSaveDialog; no changes hide it.
            UISystem.ShowSaveDialog(ConfirmSaveDialog);
        }
        else
        {
            UISystem.Instance.saveDialog.Show(false);
        }
    }

    public void RefreshArmyBattlePos()
    {
        // Writes each lineup position onto its row and stores the largest in
        // attackCityArmyBattlePos: {A:1, B:3} gives 3, and an empty lineup gives 0.
        int maxpos = 0;
        foreach (SoldierId sId in GameSystem.NewPkSoldiers.Keys)
        {
            if (GameSystem.Soldiers[sId].AttackCityPreparedSoldierStorage.ArmyGroupItem != null)
            {
                GameSystem.Soldiers[sId].AttackCityPreparedSoldierStorage.ArmyGroupItem.NumLabel = string.Format("{0}", GameSystem.NewPkSoldiers[sId]);
            }
            if (GameSystem.NewPkSoldiers[sId] > maxpos)
            {
                maxpos = GameSystem.NewPkSoldiers[sId];
            }
        }
        GameSystem.attackCityArmyBattlePos = maxpos;
    }

    public void ClearArmyBattlePos()
    {
        // Zeroes the position counter and clears the selection look of each lineup row; the caller
        // empties the lineup itself.
        GameSystem.attackCityArmyBattlePos = 0;
        foreach (SoldierId sId in GameSystem.NewPkSoldiers.Keys)
        {
            if (GameSystem.Soldiers[sId].AttackCityPreparedSoldierStorage.ArmyGroupItem != null)
            {
                GameSystem.Soldiers[sId].AttackCityPreparedSoldierStorage.ArmyGroupItem.ClearSelectState();
            }
        }
    }

    private void ConfirmSaveDialog(bool result)
    {
        if (result)
        {
            List<SetPreTroopData> preTroopsList = new List<SetPreTroopData>();
            // One entry per soldier in GameSystem.Soldiers, with pos 0 for soldiers outside the
            // lineup, so the whole prepared state is sent.
            foreach (KeyValuePair<SoldierId, Soldier> entry in GameSystem.Soldiers)
            {
                SetPreTroopData data = new SetPreTroopData();
                data.sid = (int)entry.Key;
                data.num = entry.Value.AttackCityPreparedSoldierStorage.PopulationCount;
                if (GameSystem.NewPkSoldiers.ContainsKey(entry.Key))
                {
                    data.pos = GameSystem.NewPkSoldiers[entry.Key];
                }
                else
                {
                    data.pos = 0;
                }
                data.heros.AddRange(entry.Value.AttackCityPreparedSoldierStorage.Heros);
                preTroopsList.Add(data);
            }

            NetworkManager.SetAtkCityArmys(preTroopsList, SetAtkCityArmysFinish);
        }
        else
        {
            // Declining reverts to the saved lineup through CancelSaveDialog.
            CancelSaveDialog();
        }
    }

    private void CancelSaveDialog()
    {
        //取消时删除当前选中的部队
        foreach (KeyValuePair<SoldierId, int> entry in GameSystem.NewPkSoldiers)
        {
            GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.IsSelected = false;
        }
        // Rebuilds the working lineup from the saved one and marks those soldiers selected, then
        // redraws positions and the total.
        GameSystem.NewPkSoldiers.Clear();
        foreach (KeyValuePair<SoldierId, int> entry in GameSystem.attackCityPkSoldiers)
        {
            GameSystem.NewPkSoldiers.Add(entry.Key, entry.Value);
            GameSystem.Soldiers[entry.Key].AttackCityPreparedSoldierStorage.IsSelected = true;
        }
        RefreshArmyBattlePos();
        UpdateTotalFightingPower();
    }

    public void SetAtkCityArmysFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("SetAtkCityArmysFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // The working lineup becomes the saved one, so CheckPKArmyChanged reports no change
            // until it is edited again.
            GameSystem.attackCityPkSoldiers.Clear();
            foreach (KeyValuePair<SoldierId, int> entry in GameSystem.NewPkSoldiers)
            {
                GameSystem.attackCityPkSoldiers.Add(entry.Key, entry.Value);
            }

            var troopArray = data["troop"] as JsonArray;
            for (int i = 0; i < troopArray.Count; i++)
            {
                JsonObject troop = troopArray[i] as JsonObject;
                List<Hero> heroDatas = new List<Hero>();
                var heroArray = troop["heros"] as JsonArray;
                for (int j = 0; j < heroArray.Count; j++)
                {
                    heroDatas.Add(GameSystem.Heros[(HeroId)Convert.ToInt32(heroArray[j])]);
                }
                GameSystem.Soldiers[(SoldierId)Convert.ToInt32(troop["sid"])].AttackCityPreparedSoldierStorage.SetHerosToList(heroDatas);
            }

            // Resource counts are keyed by the numeric resource id as a string.
            JsonObject resourceCounts = data["resource"] as JsonObject;
            foreach (KeyValuePair<string, object> entry in resourceCounts)
            {
                GameSystem.SetResourceCount((ResourceId)Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
            }
            if (Event_SetPreTroopFinish != null)
            {
                Event_SetPreTroopFinish.Invoke();
            }

            // An open hero choosing page closes after a successful save.
            if (UISystem.Instance.heroChoosingUI.IsVisible)
            {
                UISystem.Instance.heroChoosingUI.SetPageVisible(false);
            }
        }
    }

    public void RefreshFlags()
    {
        ResetFlags();
        // Flags are parked first; in Result they stay parked. Otherwise the first N flags of each
        // gate are placed, N being the gate's army count.
        if (AttackCityState != AttackCityState.Result)
        {
            Vector3 localPosition = new Vector3();
            float columnGap = 10f;
            float rowGap = WAR_ROUND_INTERVAL;

            if (CitySummary.Instance.gateArmys[GateId.EastGate] > 0)
            {
                for (int i = 0; i < CitySummary.Instance.gateArmys[GateId.EastGate]; i++)
                {
                    // East gate index 0 is row 1, column 0: y = 15, x = 15 × 2.35 = 35.25. Index
                    // 12 is row 2, column 1: y = 30 + 10 = 40, x = 70.5 − 19.5 = 51.
                    localPosition.y = GetRow(i) * rowGap + columnGap * GetColumn(i);
                    localPosition.x = GetRow(i) * rowGap * 2.35f - 1.95f * columnGap * GetColumn(i);
                    eastFlags[i].transform.localPosition = localPosition;
                }
            }
            if (CitySummary.Instance.gateArmys[GateId.SouthGate] > 0)
            {
                for (int i = 0; i < CitySummary.Instance.gateArmys[GateId.SouthGate]; i++)
                {
                    // The other gates mirror the east layout by flipping the sign of y, of x, or
                    // of both.
                    localPosition.y = -GetRow(i) * rowGap - columnGap * GetColumn(i);
                    localPosition.x = GetRow(i) * rowGap * 2.35f - 1.95f * columnGap * GetColumn(i);
                    southFlags[i].transform.localPosition = localPosition;
                }
            }
            if (CitySummary.Instance.gateArmys[GateId.WestGate] > 0)
            {
                for (int i = 0; i < CitySummary.Instance.gateArmys[GateId.WestGate]; i++)
                {
                    localPosition.y = -GetRow(i) * rowGap - columnGap * GetColumn(i);
                    localPosition.x = -GetRow(i) * rowGap * 2.35f + 1.95f * columnGap * GetColumn(i);
                    westFlags[i].transform.localPosition = localPosition;
                }
            }
            if (CitySummary.Instance.gateArmys[GateId.NorthGate] > 0)
            {
                for (int i = 0; i < CitySummary.Instance.gateArmys[GateId.NorthGate]; i++)
                {
                    localPosition.y = GetRow(i) * rowGap + columnGap * GetColumn(i);
                    localPosition.x = -GetRow(i) * rowGap * 2.35f + 1.95f * columnGap * GetColumn(i);
                    northFlags[i].transform.localPosition = localPosition;
                }
            }
        }
    }

    /// <summary>
    /// Indices 0–11 fall in row 1, 12–22 in row 2, 23–31 in row 3, and 32 onward in row 4.
    /// </summary>
    private int GetRow(int index)
    {
        if (index < 12)
        {
            return 1;
        }
        else if (index < 23)
        {
            return 2;
        }
        else if (index < 32)
        {
            return 3;
        }
        return 4;
    }

    /// <summary>
    /// Each later row starts one column further in: row 2 covers columns 1–11, row 3 columns 2–10,
    /// and row 4 starts at column 3.
    /// </summary>
    private int GetColumn(int index)
    {
        if (index < 12)
        {
            return index;
        }
        else if (index < 23)
        {
            return index - 12 + 1;
        }
        else if (index < 32)
        {
            return index - 23 + 2;
        }
        return index - 32 + 3;
    }

    public void ResetFlags()
    {
        Vector3 localPosition = new Vector3(-5000, 0, 0);
        // Parks every flag at x = −5000; the loop runs over eastFlags.Length for all four arrays.
        for (int i = 0; i < eastFlags.Length; i++)
        {
            eastFlags[i].transform.localPosition = localPosition;
            southFlags[i].transform.localPosition = localPosition;
            westFlags[i].transform.localPosition = localPosition;
            northFlags[i].transform.localPosition = localPosition;
        }
    }

    public AttackCityArmyItem AddAttackCityArmyItem(UIGrid grid)
    {
        AttackCityArmyItem item;
        // A pooled row is reparented under the grid; a new row subscribes the three click handlers
        // once, on creation.
        if (armyItemQueue.Count > 0)
        {
            item = armyItemQueue.Dequeue();
            item.transform.parent = grid.transform;
        }
        else
        {
            GameObject itemObject = NGUITools.AddChild(grid.gameObject, attackCityArmyItemPrefab);
            item = itemObject.GetComponent<AttackCityArmyItem>();
            item.Event_AdjustPosOnClick += AdjustPosOnClick;
            item.Event_HeadIconOnClick += ACArmyItemHeadIconOnClick;
            item.Event_SpeedUpButtonOnClick += ACArmyItemSpeedUpOnClick;
        }
        return item;
    }

    public AttackCityProgressItem AddAttackCityProgressItem()
    {
        // Takes a pooled row or a new one without recording it in usedAttackProgressItemList.
        AttackCityProgressItem progressItem;
        if (recycledAttackProgressItemQueue.Count > 0)
        {
            progressItem = recycledAttackProgressItemQueue.Dequeue();
            progressItem.transform.parent = attackProgressList.transform;
        }
        else
        {
            GameObject item = NGUITools.AddChild(attackProgressList.gameObject, attackCityProgressItemPrefab);
            progressItem = item.GetComponent<AttackCityProgressItem>();
        }
        return progressItem;
    }

    public void RecycleAllAttackCityProgressItems()
    {
        int count = usedAttackProgressItemList.Count;
        // Every used row goes to the pool under recycle and the used list empties.
        for (int i = 0; i < count; i++)
        {
            recycledAttackProgressItemQueue.Enqueue(usedAttackProgressItemList[i]);
            usedAttackProgressItemList[i].transform.parent = recycle;
        }
        usedAttackProgressItemList.Clear();
    }

    public void AdjustPosOnClick(AttackCityArmyItem item)
    {
        // Only the defender rows other than the clicked one have their adjust buttons turned off.
        foreach (AttackCityArmyItem otherItem in defenceArmyItems.Values)
        {
            if (otherItem != item)
            {
                otherItem.SetAdjustPosButtonState(false);
            }
        }
        // chosenArmyItem is set before ChosenTroopId because the setter reads it.
        chosenArmyItem = item;
        ChosenTroopId = item.TroopId;
    }

    public void ACArmyItemHeadIconOnClick(AttackCityArmyItem item)
    {
        // Stored so RefreshTroop can read the clicked row's details when the reply arrives.
        checkDetailArmyItem = item;
        NetworkManager.ACGetTroopDetail(item.TroopId, ACGetTroopDetailFinish);
    }

    public void ACArmyItemSpeedUpOnClick(AttackCityArmyItem item)
    {
        ShowAdjustArmyPosSaveDialog(false);
        // Closes the adjust dialog first, and stores the troop id the later request uses.
        ChosenSpeedUpTroopId = item.TroopId;
        speedUpDialog.Refresh(item);
        speedUpDialog.SetConfirmCallback(SpeedUpConfirm);
        speedUpDialog.Show();
    }

    public void SpeedUpConfirm(bool speedUp)
    {
        if (speedUp)
        {
            SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_soldier_confirm);
            // No request is sent when the dialog's useCount is 0.
            if (speedUpDialog.useCount > 0)
            {
                NetworkManager.UseMarchOrder(ChosenSpeedUpTroopId, (int)PropId.MovingAccelerationProp, speedUpDialog.useCount, UseMarchOrderFinish);
            }
        }
    }

    public void UseMarchOrderFinish(JsonObject data, JsonObject sendMsg)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("UseMarchOrderFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            PropData prop = DataManager.GetPropData(Convert.ToInt32(sendMsg["propID"]));
            int useCount = Convert.ToInt32(sendMsg["useNum"]);
            // Tokens are deducted by the useNum the request sent, and the reply's hours are Value
            // × useCount / 3600, so a Value of 3600 with 2 uses reads 2.
            GameSystem.Props[PropId.MovingAccelerationProp].PropCount -= useCount;
            UISystem.ShowDialog(string.Format(TextManager.GetText("ac_speed_up_success"), prop.Value * useCount / 3600), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
            RefreshACArmyItems(showAttackerTab);
            if (Player.Family != null)
            {
                NetworkManager.GetCitySummery(ChosenCityNo, Player.Family.OwnCityList.Contains(ChosenCityNo), CitySummary.GetCitySummeryFinish, 0, 0);
            }
        }
    }

    public void TroopDetailCloseOnClick()
    {
        armyAndBattleInfoRegion.SetActive(true);
        troopDetailPage.SetActive(false);
    }

    public void ACGetTroopDetailFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);

        Debug.Log(String.Format("ACGetTroopDetailFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            var armysArray = data["troop"] as JsonArray;
            RefreshTroop(armysArray);
        }


    }

    public void RefreshTroop(JsonArray troopDatas)
    {
        // Earlier detail rows return to their pools before new ones are built.
        troopDetailPage.SetActive(true);
        foreach (ArmySimpleInfoItem item in heroDetailItemList)
        {
            recycledHeroItemQueue.Enqueue(item);
            item.transform.parent = recycle;
        }
        foreach (ArmySimpleInfoItem item in soldierDetailItemList)
        {
            recycledSoldierItemQueue.Enqueue(item);
            item.subItemTable.Reposition();
            item.transform.parent = recycle;
        }
        soldierDetailItemList.Clear();
        heroDetailItemList.Clear();
        // Sent-army rows take name, icon, family and power from the clicked row; other rows show
        // the player's own profile and compute power from the troop data.
        if (checkDetailArmyItem.IsSendArmy)
        {
            ownerIconItem.HeadIconId = checkDetailArmyItem.playerIconItem.HeadIconId;
            ownerNameLabel.text = checkDetailArmyItem.playerNameLabel.text;
            familyLabel.text = checkDetailArmyItem.FamilyName;
        }
        else
        {
            ownerIconItem.HeadIconId = Player.HeadIconId;
            ownerNameLabel.text = Player.PlayerName;
            if (Player.Family != null)
            {
                familyLabel.text = Player.Family.Name;
            }
        }

        towerValueLabel.text = LocalizationTool.GetText("defender_attack") + "0%";
        wallValueLabel.text = LocalizationTool.GetText("defender_defence") + "0%";
        List<Soldier> list = GameSystem.ConstructSolderList(troopDatas, (int)DataConst.ACROLE.ATTACK);
        List<int> posList = GameSystem.ConstructSolderPosList(troopDatas);
        if (checkDetailArmyItem.IsSendArmy)
        {
            fightingForceLabel.text = checkDetailArmyItem.FightForce.ToString();
        }
        else
        {
            List<Soldier> soldierList = GameSystem.ConstructSolderList(troopDatas, (int)DataConst.ACROLE.ATTACK);
            fightingForceLabel.text = GameSystem.CalculateArmyFightingForce(soldierList, (int)DataConst.ACROLE.ATTACK).ToString();
        }

        // Soldiers with no population and no heroes get no row; posList is read at the same index
        // as the soldier list.
        for (int i = 0; i < list.Count; i++)
        {
            Soldier soldier = list[i];
            if (soldier.AttackCityPreparedSoldierStorage.PopulationCount > 0 || soldier.AttackCityPreparedSoldierStorage.Heros.Count > 0)
            {
                AddSoldierItem(soldier, posList[i]);
            }
        }

        // Repositioning is spread over three coroutines, each waiting first, ending with the table
        // and its scroll view.
        StartCoroutine(RepositionItemPrior1());
    }

    public void AddSoldierItem(Soldier soldier, int pos)
    {
        ArmySimpleInfoItem item = null;
        if (recycledSoldierItemQueue.Count > 0)
        {
            item = recycledSoldierItemQueue.Dequeue();
            item.transform.parent = detailArmysTable.transform;
        }
        else
        {
            GameObject itemObject = NGUITools.AddChild(detailArmysTable.gameObject, enemyArmyItemPrefab);
            item = itemObject.GetComponent<ArmySimpleInfoItem>();
        }
        // The row is named by position padded to three digits: position 7 becomes "007".
        item.gameObject.name = String.Format("{0:000}", pos);
        soldierDetailItemList.Add(item);
        item.DataObject = soldier;
        // Each prepared hero gets a sub-row in the soldier row's sub-table.
        foreach (Hero hero in soldier.AttackCityPreparedSoldierStorage.Heros)
        {
            AddHeroItem(hero, item.subItemTable);
        }
        item.RepositionChild();
    }

    public void AddHeroItem(Hero hero, UITable parentObj)
    {
        ArmySimpleInfoItem item = null;
        if (recycledHeroItemQueue.Count > 0)
        {
            item = recycledHeroItemQueue.Dequeue();
            item.transform.parent = parentObj.transform;
            // Reused hero rows get their scale and position reset before layout.
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
        }
        else
        {
            GameObject itemObject = NGUITools.AddChild(parentObj.gameObject, enemyArmySubItemPrefab);
            item = itemObject.GetComponent<ArmySimpleInfoItem>();
        }
        item.name = String.Format("{0}.HeroDetailItemList", (int)hero.Id);
        heroDetailItemList.Add(item);
        item.DataObject = hero;
        item.RepositionChild();
    }

    private IEnumerator RepositionItemPrior1()
    {
        // Waits, repositions the first queued group, clears it and starts the second pass.
        yield return new WaitForSeconds(0f);

        foreach (ArmySimpleInfoItem item in needRepositionItemPrior1)
        {
            item.RepositionChild();
        }

        needRepositionItemPrior1.Clear();

        StartCoroutine(RepositionItemPrior2());
    }

    private IEnumerator RepositionItemPrior2()
    {
        // The second pass also resets scale and position before layout, then starts the final
        // pass.
        yield return new WaitForSeconds(0f);

        foreach (ArmySimpleInfoItem item in needRepositionItemPrior2)
        {
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            item.RepositionChild();
        }

        needRepositionItemPrior2.Clear();

        StartCoroutine(RepositionItemPrior3());

    }

    private IEnumerator RepositionItemPrior3()
    {
        yield return new WaitForSeconds(0f);

        detailArmysTable.Reposition();
        detailArmysTable.transform.parent.GetComponent<UIScrollView>().ResetPosition();
    }

    public void RemoveAllAttackCityArmyItems()
    {
        // Rows from all three lists go to the shared pool under recycle and each dictionary
        // empties.
        foreach (AttackCityArmyItem item in attackArmyItems.Values)
        {   
            armyItemQueue.Enqueue(item);
            item.transform.parent = recycle;
        }
        attackArmyItems.Clear();

        foreach (AttackCityArmyItem item in defenceArmyItems.Values)
        {
            armyItemQueue.Enqueue(item);
            item.transform.parent = recycle;
        }
        defenceArmyItems.Clear();

        foreach (AttackCityArmyItem item in recallArmyItems.Values)
        {
            armyItemQueue.Enqueue(item);
            item.transform.parent = recycle;
        }
        recallArmyItems.Clear();
    }

    private void InitArmy(bool defenceSide, SoldierId sId)
    {
        if (defenceSide)
        {
            // The defender side takes the soldier id and returns to +450; the attacker side
            // returns to −450.
            defenceArmy.GetComponent<AttackCityArmy>().SoldierId = sId;
            defenceArmyPos.x = ARMY_INIT_POS_X;
            defenceArmy.transform.localPosition = defenceArmyPos;
        }
        else
        {
            attackArmy.GetComponent<AttackCityArmy>().SoldierId = sId;
            attackArmyPos.x = -ARMY_INIT_POS_X;
            attackArmy.transform.localPosition = attackArmyPos;
        }
    }

    private void UpdateArmyPos()
    {
        // Each army advances until it reaches x = 0 and stops there: from 450 at 150 per second it
        // takes 3 seconds, and a frame that would overshoot snaps to 0.
        float moveStep = ARMY_MOVE_SPEED*RealTime.deltaTime;
        if (attackArmyPos.x < 0)
        {
            attackArmyPos.x += moveStep;
            if (attackArmyPos.x >= 0)
            {
                attackArmyPos.x = 0;
            }
            attackArmy.transform.localPosition = attackArmyPos;
        }
        if (defenceArmyPos.x > 0)
        {
            defenceArmyPos.x -= moveStep;
            if (defenceArmyPos.x <= 0)
            {
                defenceArmyPos.x= 0;
            }
            defenceArmy.transform.localPosition = defenceArmyPos;
        }
    }

    public int ChosenCityNo
    {
        get { return chosenCityNo; }
        set { chosenCityNo = value; }
    }

    public int ChosenSpeedUpTroopId
    {
        get { return chosenSpeedUpTroopId; }
        set { chosenSpeedUpTroopId = value; }
    }

    public int ChosenTroopId
    {
        get
        {
            return chosenTroopId;
        }
        set
        {
            // The dialog logic runs only for an owned city with a chosen row that belongs to the
            // player and has arrived; a foreign or moving troop closes the dialog.
            if (Player.Family != null && Player.Family.OwnCityList.Contains(ChosenCityNo) && chosenArmyItem != null)
            {
                if (chosenArmyItem.PeerUid == Player.UID && chosenArmyItem.CheckArrived())
                {
                    // Value 0 closes it; a new troop opens it; clicking the same troop again
                    // closes an open dialog and reopens a closed one.
                    if (value == 0)
                    {
                        ShowAdjustArmyPosSaveDialog(false);
                    }
                    else if (value != chosenTroopId)
                    {
                        ShowAdjustArmyPosSaveDialog(true);
                    }
                    else if (UISystem.Instance.saveDialog5Btn.IsVisible)
                    {
                        ShowAdjustArmyPosSaveDialog(false);
                    }
                    else
                    {
                        ShowAdjustArmyPosSaveDialog(true);
                    }
                }
                else
                {
                    ShowAdjustArmyPosSaveDialog(false);
                }
            }
            chosenTroopId = value;
        }
    }

    public void ShowAdjustArmyPosSaveDialog(bool show)
    {
        if (show)
        {
            // The adjust dialog opens only in DeclareAndSendArmy.
            if (AttackCityState != AttackCityState.DeclareAndSendArmy)
            {
                return;
            }
            // Buttons 1–5 carry the gate labels in the order gate_4, gate_3, gate_5, gate_2,
            // gate_1; gateBtnId is the chosen gate's button in the numbering AdjustArmyPosCallback
            // reads back.
            int gateBtnId = 0;
            switch (chosenGateId)
            {
                case GateId.NorthGate:
                    gateBtnId = 1;
                    break;
                case GateId.WestGate:
                    gateBtnId = 2;
                    break;
                case GateId.InnerCity:
                    gateBtnId = 3;
                    break;
                case GateId.SouthGate:
                    gateBtnId = 4;
                    break;
                case GateId.EastGate:
                    gateBtnId = 5;
                    break;
            }
            UISystem.ShowSaveDialog5Btn(TextManager.GetText("ac_adjust_troop"),
                TextManager.GetText(String.Format("gate_{0}", 4)),
                TextManager.GetText(String.Format("gate_{0}", 3)),
                TextManager.GetText(String.Format("gate_{0}", 5)),
                TextManager.GetText(String.Format("gate_{0}", 2)),
                TextManager.GetText(String.Format("gate_{0}", 1)),
                AdjustArmyPosCallback,
                gateBtnId);
        }
        else
        {
            // Hiding also turns off every defender row's adjust button.
            foreach (AttackCityArmyItem item in defenceArmyItems.Values)
            {
                item.SetAdjustPosButtonState(false);
            }
            UISystem.CloseSaveDialog5Btn();
        }
    }

    /// <summary>
    /// Any button number other than 1 to 5 leaves gateId at 0, and no transfer is sent.
    /// </summary>
    public void AdjustArmyPosCallback(int btnId)
    {
        GateId gateId = 0;
        switch (btnId)
        {
            case 1:
                gateId = GateId.NorthGate;
                break;
            case 2:
                gateId = GateId.WestGate;
                break;
            case 3:
                gateId = GateId.InnerCity;
                break;
            case 4:
                gateId = GateId.SouthGate;
                break;
            case 5:
                gateId = GateId.EastGate;
                break;
        }
        if (gateId != 0)
        {
            NetworkManager.ACTroopTransfer(chosenTroopId, (int)gateId, ACTroopTransferFinish);
        }
    }

    public void ACTroopTransferFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("ACTroopTransferFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // After a transfer the dialog closes, the default tab reloads and the city summary is
            // requested again.
            ShowAdjustArmyPosSaveDialog(false);
            RefreshACArmyItems(!isOurCity);
            AttackerTabPressed(!isOurCity);
            if (Player.Family != null)
            {
                NetworkManager.GetCitySummery(ChosenCityNo, Player.Family.OwnCityList.Contains(ChosenCityNo), CitySummary.GetCitySummeryFinish, 0, 0);
            }
        }
    }

    public void ShowRecallArmyPage(bool show)
    {
        // The recall page, the bottom bar and the recall bar share one visibility; the list is
        // requested only when showing.
        recallArmyPage.SetActive(show);
        pageBottom.SetActive(show);
        recallArmyPageBar.SetActive(show);

        if (show)
        {
            NetworkManager.RecallList(ChosenCityNo, RecallListFinish);

        }

    }

    public void ButtonRankRewardOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // A claimed reward shows a dialog instead of a request.
        if (selfRankData.rewardIsRecv)
        {
            UISystem.ShowDialog(TextManager.GetText("ac_has_got_reward"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
        else
        {
            NetworkManager.AcRankReward(ChosenCityNo, AcRankRewardFinish);
        }
    }

    private void RefreshRankRewardGainButton()
    {
        // A rank above 0 shows the rank bar with the button pressed when claimed; rank 0 or below
        // hides the bar.
        if (selfRankData.rank > 0)
        {
            rankBarInfo.SetActive(true);
            if (selfRankData.rewardIsRecv)
            {
                rankRewardButtonState.Press = true;
            }
            else
            {
                rankRewardButtonState.Press = false;
            }
        }
        else
        {
            rankBarInfo.SetActive(false);
        }
    }

    public void ButtonRankOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // The ranking page opens only when CitySummary reports an nRank above 0.
        if (CitySummary.Instance.nRank > 0)
        {
            UISystem.Instance.rankingUI.SetPageVisible(true);
            pageBottom.SetActive(true);
            armyPageTroopsBar.SetActive(false);
            rankPageBar.SetActive(true);
            RefreshRankRewardGainButton();

            selfRankInfo1.gameObject.SetActive(false);
            selfRankInfo2.gameObject.SetActive(false);
            selfRankInfo3.gameObject.SetActive(false);
            // Removing before adding keeps the close handler subscribed once across repeated
            // clicks.
            UISystem.Instance.rankingUI.Event_RankPageClose -= RankPageClose;
            UISystem.Instance.rankingUI.Event_RankPageClose += RankPageClose;
            NetworkManager.AcRankData(ChosenCityNo, AcRankDataFinish);
        }
        else
        {
            UISystem.ShowDialog(TextManager.GetText("ac_no_rank_data"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        }
    }

    private void AcRankDataFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("AcRankDataFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // The ranking page's own list is cleared and refilled in reply order.
            List<ACRankingData> acRankingDatas = UISystem.Instance.rankingUI.AcRankingList;
            acRankingDatas.Clear();

            var rankList = data["rank"] as JsonArray;
            foreach (JsonObject rank in rankList)
            {
                ACRankingData acRankingData = new ACRankingData();
                acRankingData.nkill = Convert.ToInt32(rank["nkill"]);
                acRankingData.playerId = Convert.ToInt32(rank["uid"]);
                acRankingData.playerName = rank["nick"].ToString();
                acRankingData.playerIcon = Convert.ToInt32(rank["icon"]);
                acRankingData.serverid = Convert.ToInt32(rank["serverid"]);
                acRankingData.teamid = Convert.ToInt32(rank["teamid"]);
                acRankingData.ranking = Convert.ToInt32(rank["urank"]);
                acRankingDatas.Add(acRankingData);
            }

            JsonObject koData = data["kill"] as JsonObject;
            ACRankingData koRankingData  = UISystem.Instance.rankingUI.KoRankingData;
            // koUid is always copied; the other fields update only when winuid is not 0.
            koRankingData.koUid = Convert.ToInt32(koData["winuid"]);
            if (Convert.ToInt32(koData["winuid"]) != 0)
            {
                koRankingData.nkill = Convert.ToInt32(koData["nkill"]);
                koRankingData.playerId = Convert.ToInt32(koData["uid"]);
                koRankingData.playerName = koData["nick"].ToString();
                koRankingData.playerIcon = Convert.ToInt32(koData["icon"]);
                koRankingData.serverid = Convert.ToInt32(koData["serverid"]);
                koRankingData.teamid = Convert.ToInt32(koData["teamid"]);
            }

            JsonObject selfDatas = data["self"] as JsonObject;
            selfRankData.rank = Convert.ToInt32(selfDatas["urank"]);
            selfRankData.kill = Convert.ToInt32(selfDatas["ukill"]);
            selfRankData.rewardIsRecv = Convert.ToInt32(selfDatas["isrecv"]) == 1;

            RefreshRankRewardGainButton();

            selfRankInfo1.gameObject.SetActive(true);
            selfRankInfo2.gameObject.SetActive(true);
            selfRankInfo3.gameObject.SetActive(true);
            selfRankInfo1.text = string.Format(TextManager.GetText("ac_reward_self_info_1"), selfRankData.kill, selfRankData.rank);
            selfRankInfo2.text = string.Format(TextManager.GetText("ac_reward_self_info_2"), selfRankData.kill, GetACRankReward(selfRankData.rank));
            // The third line shows only when a ko winner exists and it is the player.
            if (koRankingData.koUid != 0 && koRankingData.playerId == Player.UID)
            {
                selfRankInfo3.gameObject.SetActive(true);
                selfRankInfo3.text = string.Format(TextManager.GetText("ac_reward_self_info_3"), GetACRankKoReward());
            }
            else
            {
                selfRankInfo3.gameObject.SetActive(false);
            }
            
            
            UISystem.Instance.rankingUI.RefreshForACRankingData();
        }
    }

    /// <summary>
    /// Returns the first type-1 row whose range holds rank, or 0: with rows 1–1 paying 500 and 2–10
    /// paying 200, rank 4 gets 200.
    /// </summary>
    private int GetACRankReward(int rank)
    {
        int reward = 0;
        AttackCityRewardDatas attackCityRewardDatas = DataManager.GetAttackCityRewardDatas();
        foreach (AttackCityRewardData data in attackCityRewardDatas.list)
        {
            if (data.RankingType == 1)
            {
                if (rank >= data.RankFrom && rank <= data.RankTo)
                {
                    reward = data.Reward1Count;
                    break;
                }
            }
        }
        return reward;
    }

    /// <summary>
    /// Scans from the end, so the last type-2 row wins; 0 when there is none.
    /// </summary>
    private int GetACRankKoReward()
    {
        int reward = 0;
        AttackCityRewardDatas attackCityRewardDatas = DataManager.GetAttackCityRewardDatas();
        for (int i = attackCityRewardDatas.list.Count - 1; i >= 0; i--)
        {
            if (attackCityRewardDatas.list[i].RankingType == 2)
            {
                reward = attackCityRewardDatas.list[i].Reward1Count;
                break;
            }
        }
        return reward;
    }

    public void AcRankRewardFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("AcRankRewardFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            var reward = data["reward"] as JsonObject;
            UISystem.ShowRewardDialog(LocalizationTool.GetText("receive"), LocalizationTool.GetText("confirm"), ItemHelper.ReceiveItems(reward));
            // Marked claimed locally so the next click shows the already-claimed dialog.
            selfRankData.rewardIsRecv = true;
            RefreshRankRewardGainButton();
        }
    }

    public void ButtonDailyRewardOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        NetworkManager.AcDailyReward(ChosenCityNo, AcDailyRewardFinish);
    }

    public void AcDailyRewardFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("AcDailyRewardFinish  --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            var reward = data["reward"] as JsonObject;
            UISystem.ShowRewardDialog(LocalizationTool.GetText("receive"), LocalizationTool.GetText("confirm"), ItemHelper.ReceiveItems(reward));
            // The daily reward is marked gained in CitySummary and the button hides.
            CitySummary.Instance.GainDailyReward(ChosenCityNo);
            buttonDailyReward.SetActive(false);
        }
    }

    private void GetAttackCityStateCallback(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("GetAttackCityStateCallback --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // Assigned through the property, so the setter's refreshes run.
            UISystem.Instance.attackCityUI.AttackCityState = (AttackCityState)Convert.ToInt32(data["phase"]);
            // cityreward is optional and goes to the world map only when present.
            if (data.ContainsKey("cityreward"))
            {
                UISystem.Instance.worldMapUI.SetAttackCityRewardText(Convert.ToString(data["cityreward"]));
            }
        }
    }

    public void RankPageClose()
    {
        pageBottom.SetActive(false);
        rankPageBar.SetActive(false);
    }

    public void ButtonRecallOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        ShowRecallArmyPage(true);
    }

    public void ShowPageBottomArmyPageSendTroopsBar(bool show)
    {
        armyPageSendTroopsBar.SetActive(show);
    }

    /// <summary>
    /// Stores milliseconds, the unit GetLeftSendArmyTime compares with.
    /// </summary>
    public void SetSendArmyEndTimeDateTime(long ms)
    {
        sendArmyEndTime = ms;
    }

    public void SetACStartTimeDateTime(long ms)
    {
        attackCityStartTime = ms;
    }

    /// <summary>
    /// Collects the player's own attacker rows; the detail opens only if at least one has arrived,
    /// otherwise a dialog shows.
    /// </summary>
    public void ShowPreAttackCityDetail(AttackCityArmyItem attackTarget)
    {
        List<AttackCityArmyItem> myAttackerItems = new List<AttackCityArmyItem>();
        bool myAttackerArrived = false;
        foreach (KeyValuePair<int, AttackCityArmyItem> entry in attackArmyItems)
        {
            if (entry.Value.PeerUid == Player.UID)
            {
                myAttackerItems.Add(entry.Value);
                if (!myAttackerArrived)
                {
                    myAttackerArrived = entry.Value.CheckArrived();
                }
            }
        }
        if (myAttackerArrived)
        {
            preAttackCityDetailContent.ShowMyAttackCityArmy(myAttackerItems, attackTarget);
        }
        else
        {
            UISystem.ShowDialog(LocalizationTool.GetText("no_arrived_army"), null, ConfirmStyle.NoButton, XiaoChanStyle.naughty);
        }
    }

    private void UpdatePreAttackCityFightCount()
    {
        // Shown only for a city the family does not own during DeclareAndSendArmy, with the
        // player's remaining pre-fight count.
        if (!isOurCity && AttackCityState == AttackCityState.DeclareAndSendArmy)
        {
            preAttackCityFightCountLabel.gameObject.SetActive(true);
            preAttackCityFightCountLabel.text = string.Format(LocalizationTool.GetText("left_pre_fight_count_"), Player.LeftPreAttackCityFightCount);
        }
        else
        {
            preAttackCityFightCountLabel.gameObject.SetActive(false);
        }
    }
}
