/*
 * Walks the reward's three arrays in step, adds each item to the stock in GameSystem (resource
 * count, prop count or owned heroes) and copies its display name and sprite onto the returned
 * item.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// Gives the player a reward {type: [], id: [], num: []} (type 1 resource, 2 prop, 3 hero) and
/// returns its items for the reward dialog.
/// </summary>
public static class ItemHelper
{
    public static List<RewardItem> ReceiveItems(JsonObject reward)
    {
        List<RewardItem> items = new List<RewardItem>();
        JsonArray types = reward["type"] as JsonArray;
        JsonArray ids = reward["id"] as JsonArray;
        JsonArray nums = reward["num"] as JsonArray;
        // Index i pairs types[i], ids[i] and nums[i], and the count comes from types alone.
        // Example: type [1,2], id [5,1006], num [100,2] adds 100 Gold and 2 of prop 1006.
        for (int i = 0; i < types.Count; i++)
        {
            RewardItem item = new RewardItem();
            item.type = Convert.ToInt32(types[i]);
            item.id = Convert.ToInt32(ids[i]);
            item.num = Convert.ToInt32(nums[i]);
            if (item.type == 1)
            {
                Resource resource = GameSystem.Resources[(ResourceId)item.id];
                // Resource counts change only through SetCount, so the new total is computed here
                // as old plus reward.
                resource.SetCount(resource.ResourceCount + item.num);
                item.NameText = resource.NameText;
                item.SpriteNameText = resource.SpriteNameText;
            }
            else if (item.type == 2)
            {
                Prop prop = GameSystem.Props[(PropId)item.id];
                prop.PropCount += item.num;
                item.NameText = prop.NameText;
                item.SpriteNameText = prop.SpriteNameText;
            }
            else
            {
                Hero hero;
                // Any type other than 1 or 2 lands here; an owned hero is not added again, and num
                // is not used.
                if (!GameSystem.Heros.TryGetValue((HeroId)item.id, out hero))
                {
                    hero = new Hero((HeroId)item.id);
                    GameSystem.Heros.Add(hero.Id, hero);
                }
                item.NameText = hero.NameText;
                item.SpriteNameText = hero.SpriteNameText;
            }
            items.Add(item);
        }
        return items;
    }
}

public class RewardItem
{
    public int type;
    public int id;
    public int num;
    public string NameText;
    public string SpriteNameText;
}
