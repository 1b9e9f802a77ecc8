/*
 * Hero ties a hero id to its table row and builds its text key, sprite name and head icon id from
 * that id; HeroStorage keeps a list of heroes without repeats.
 */
using System.Collections.Generic;

public class Hero
{
    public HeroId Id;
    public HeroData HeroData;

    public Hero(HeroId id)
    {
        Id = id;
        HeroData = DataManager.GetHeroData(id);
    }

    public string NameText
    {
        get { return TextManager.GetText("hero_name_" + (int)Id); }
    }

    public string SpriteNameText
    {
        get { return "hero_" + (int)Id; }
    }

    public int HeadIconId
    {
        // Example: hero id 7 gives head icon 20007.
        get { return 20000 + (int)Id; }
    }
}

public class HeroData
{
    public int Quality;
}

/// <summary>
/// Heroes away with the player's siege troops.
/// </summary>
public class HeroStorage
{
    public List<Hero> Heros = new List<Hero>();

    public void AddHero(Hero hero)
    {
        // Hero keeps reference equality, so Contains only catches the same object; a second Hero
        // with an equal Id is still added.
        if (!Heros.Contains(hero))
        {
            Heros.Add(hero);
        }
    }

    public void RemoveHero(Hero hero)
    {
        Heros.Remove(hero);
    }
}
