using UnityEngine;

/// <summary>
/// Market page; a discount event makes its next shop refresh free, shown by the free mark.
/// </summary>
public class MarketUI : BaseUI
{
    public GameObject freeRefreshMark;

    void Awake()
    {
        freeRefreshMark.SetActive(false);
    }

    public void ReadyToRefreshShopFreely(bool ready)
    {
        freeRefreshMark.SetActive(ready);
    }
}
