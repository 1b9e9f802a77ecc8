using System;
using SimpleJson;
using UnityEngine;

/// <summary>
/// World map page: shows the attack-city phase and reward text, and opens a city's attack-city
/// page when the city is clicked.
/// </summary>
public class WorldMapUI : BaseUI
{
    public UILabel acStateLabel;
    public UILabel attackCityRewardLabel;

    public int CurrentStateId { get; set; }

    public void RefreshACState()
    {
        acStateLabel.text = UISystem.Instance.attackCityUI.GetACStateStr();
    }

    public void SetAttackCityRewardText(string text)
    {
        attackCityRewardLabel.text = text;
    }

    public void EnterFromAttackCity()
    {
        SetPageVisible(true);
    }

    /// <summary>
    /// The attack-city page opens once the city summary arrives, in place of the main, city and
    /// world-map pages.
    /// </summary>
    public void CityOnClick(int cityNo)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        OpenAttackCity(cityNo, Player.Family != null && Player.Family.OwnCityList.Contains(cityNo), delegate
        {
            UISystem.Instance.mainUI.SetPageVisible(false);
            UISystem.Instance.cityUI.SetPageVisible(false);
            SetPageVisible(false);
            UISystem.Instance.attackCityUI.ShowPage(cityNo);
        });
    }

    /// <summary>
    /// Sets the attack-city page up on first use, asks for the city summary, then shows the page
    /// only when the summary came back OK.
    /// </summary>
    public static void OpenAttackCity(int cityNo, bool ownCity, Action show)
    {
        AttackCityUI attackCityUI = UISystem.Instance.attackCityUI;
        if (!attackCityUI.IsInited)
        {
            attackCityUI.Init();
        }
        NetworkManager.GetCitySummery(cityNo, ownCity, delegate(JsonObject data)
        {
            CitySummary.GetCitySummeryFinish(data);
            if (NetworkManager.CODE_OK == Convert.ToInt32(data["code"]))
            {
                show();
            }
        }, 0, 0);
    }
}
