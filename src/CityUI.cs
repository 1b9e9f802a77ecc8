using UnityEngine;

/// <summary>
/// The player's city page: the market's new-offer dot and the robbers in the city.
/// </summary>
public class CityUI : BaseUI
{
    public GameObject marketDot;

    public int RobberCount { get; set; }

    void Awake()
    {
        marketDot.SetActive(false);
    }

    public void ShowMarketDot(bool show)
    {
        marketDot.SetActive(show);
    }
}
