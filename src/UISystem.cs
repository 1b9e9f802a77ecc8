using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the UI pages and dialogs of the scene, the stack of open pages, and shows the dialogs.
/// The main, city and world-map pages are the starting screen; every other page and dialog starts
/// hidden.
/// </summary>
public class UISystem : MonoBehaviour
{
    public static UISystem Instance;

    public AttackCityUI attackCityUI;
    public WorldMapUI worldMapUI;
    public ArmyInfoUI armyInfoUI;
    public MainUI mainUI;
    public CityUI cityUI;
    public MarketUI marketUI;
    public FamilyUI familyUI;
    public HeroGroupUI heroGroupUI;
    public HeroChoosingUI heroChoosingUI;
    public PreBattleUI preBattleUI;
    public BattleUI battleUI;
    public RankingUI rankingUI;
    public WorldChatUI worldChatUI;
    public SaveDialog saveDialog;
    public SaveDialog5Btn saveDialog5Btn;
    public ConfirmDialog confirmDialog;
    public RewardDialog rewardDialog;

    internal List<BaseUI> pageStack = new List<BaseUI>();

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        foreach (MonoBehaviour ui in new MonoBehaviour[] { armyInfoUI, marketUI, familyUI, heroGroupUI, heroChoosingUI, preBattleUI, battleUI, rankingUI, worldChatUI, saveDialog, saveDialog5Btn, confirmDialog, rewardDialog })
        {
            ui.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the page on top of the stack and takes it off.
    /// </summary>
    public static void PopPage()
    {
        List<BaseUI> stack = Instance.pageStack;
        if (stack.Count > 0)
        {
            stack[stack.Count - 1].gameObject.SetActive(false);
            stack.RemoveAt(stack.Count - 1);
        }
    }

    /// <summary>
    /// Pops the pages opened above the given one, which stays on top.
    /// </summary>
    public static void PopPageStopAt(BaseUI page)
    {
        List<BaseUI> stack = Instance.pageStack;
        while (stack.Count > 0 && stack[stack.Count - 1] != page)
        {
            PopPage();
        }
    }

    public static void ShowDialog(string text, string title, ConfirmStyle style, XiaoChanStyle xiaoChanStyle, Action<bool> callback = null)
    {
        Instance.confirmDialog.Show(text, title, style, xiaoChanStyle, callback, Instance.transform);
    }

    public static void ShowAddTrickBagDialog(string text, string title, ConfirmStyle style, XiaoChanStyle xiaoChanStyle, Action<bool> callback)
    {
        ShowDialog(text, title, style, xiaoChanStyle, callback);
    }

    public static void ShowHelpTipDialog(string text, string title)
    {
        ShowDialog(text, title, ConfirmStyle.Yes, XiaoChanStyle.normal);
    }

    /// <summary>
    /// The one-time tip is shown at the anchor it explains.
    /// </summary>
    public static void ShowHelpTipOnceDialog(string text, string title, Transform anchor)
    {
        Instance.confirmDialog.Show(text, title, ConfirmStyle.Yes, XiaoChanStyle.normal, null, anchor);
    }

    public static void ShowRewardDialog(string title, string button, List<RewardItem> items)
    {
        Instance.rewardDialog.Show(title, button, items);
    }

    public static void ShowSaveDialog(Action<bool> callback)
    {
        Instance.saveDialog.callback = callback;
        Instance.saveDialog.Show(true);
    }

    public static void CloseSaveDialog()
    {
        Instance.saveDialog.Show(false);
    }

    public static void ShowSaveDialog5Btn(string title, string btn1, string btn2, string btn3, string btn4, string btn5, Action<int> onBtn, int selectedBtn)
    {
        Instance.saveDialog5Btn.Show(title, new string[] { btn1, btn2, btn3, btn4, btn5 }, onBtn, selectedBtn);
    }

    public static void CloseSaveDialog5Btn()
    {
        Instance.saveDialog5Btn.gameObject.SetActive(false);
    }
}
