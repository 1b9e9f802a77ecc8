/*
 * Fills one result card of a random event: assigning RandomEvent chooses, from the event type,
 * whether the hero picture or the resource icon is shown, sets that image, a randomly picked
 * localized message variant and the sound for the card. The sound is played only from OnEnable, so
 * the event has to be assigned before the card's object is enabled; assigning it to an already
 * enabled card changes image and text but plays nothing until the next enable. Message keys are
 * built as a prefix plus a random index from RandomTool.IntRange(1, a per-event constant), and
 * several keys receive format arguments such as names and counts.
 */
using UnityEngine;
using GOLib.Tool;
using LuaFramework;
using SLGSanGuo.DataClass;

//逻辑：stateValue 数值表示的什么状态
//0：武将在我这
//1：没有该武将 但是给了武将招募机率 招募成功
//2：没有该武将升级成功
public class RandomEventItem : MonoBehaviour
{


	public UITexture heroTexture;
	public UILabel heroNameLabel;
	public UISprite resourceSprite;
	public UILabel eventLabel;
	/// <summary>
	/// Hidden in Start and again on every assignment; nothing in this class turns it on.
	/// </summary>
	public LevelUpVFX heroLevelUpVFX;

	private RandomEvent randomEvent;
	/// <summary>
	/// Sound chosen by the last assignment; 0 means none, which OnEnable skips. The field shares
	/// its enum type's name, so the sfxClipName.sfx_... lines below resolve to enum members.
	/// </summary>
	private sfxClipName sfxClipName;
	
	public RandomEvent RandomEvent
	{
		get { return randomEvent; }
		set
		{
			randomEvent = value;
			// The card is reused for different events, so the level-up effect, the sound and the
			// icon scale left by the previous event are reset before the switch.
			heroLevelUpVFX.gameObject.SetActive(false);
			sfxClipName = 0;
			// Icons are shown at twice their size by default; only the Nothing case and GetTask
			// with an existing task put the icon's parent back to scale 1.
			resourceSprite.transform.parent.localScale = Vector3.one * 2f;
			
			switch (randomEvent.type)
			{
				// Both resource kinds share the icon setup and differ only in the message key
				// prefix; the icon is the resource's own sprite.
				case RandomEventType.FindResource:
				case RandomEventType.FindDoubleResource:
					sfxClipName = sfxClipName.sfx_gain_resource;
					heroTexture.gameObject.SetActive(false);
					resourceSprite.gameObject.SetActive(true);
					resourceSprite.spriteName = randomEvent.resource.SpriteNameText;
					resourceSprite.MakePixelPerfect();
					// The display name is looked up by numeric resource id, e.g. an id of 3 gives
					// the key resource_name_3.
					string resourceName = LocalizationTool.GetText(string.Format("resource_name_{0}", (int)randomEvent.resource.Id));
					//寻到资源选中：恭喜!发掘到资源{0}，获得数量{1}
					if (randomEvent.type == RandomEventType.FindResource)
					{
						// The message gets {0} the resource name and {1} randomEvent.itemAddCount.
						int rIndexGet = RandomTool.IntRange(1, Constant.LOC_EVENT_RESOURCE_GET_MAX_NUMBER);
						eventLabel.text = string.Format(LocalizationTool.GetText(string.Format("event_resource_get_{0}", rIndexGet)), resourceName, randomEvent.itemAddCount);
					}
					else
					{
						// Same arguments as above, taken from the event_resource_get_double_ keys.
						int rIndexGet2 = RandomTool.IntRange(1, Constant.LOC_EVENT_RESOURCE_GET2_MAX_NUMBER);
						eventLabel.text = string.Format(LocalizationTool.GetText(string.Format("event_resource_get_double_{0}", rIndexGet2)), resourceName, randomEvent.itemAddCount);
					}
				    break;
				case RandomEventType.FindHero:
					sfxClipName = sfxClipName.sfx_gain_hero;
					heroTexture.gameObject.SetActive(true);
					resourceSprite.gameObject.SetActive(false);
					// For heroes the picture is loaded into heroTexture by sprite name and the
					// resource icon is hidden.
					ArtResManager.LoadHeroImage(randomEvent.hero.SpriteNameText, heroTexture, false);

					// Label colours depend on hero quality 1 to 4; any other quality falls to the
					// default pair, where both colours are full white.
					switch (randomEvent.hero.HeroData.Quality)
					{
						case 4:
							heroNameLabel.effectColor = new Color(0xfb / 255f, 255 / 255f, 0, 255 / 255f);
							heroNameLabel.color = new Color(255 / 255f, 0xa4 / 255f, 0, 255 / 255f);
							break;
						case 3:
							heroNameLabel.effectColor = new Color(255 / 255f, 0x3e / 255f, 0xda / 255f, 255 / 255f);
							heroNameLabel.color = new Color(0x6e / 255f, 7 / 255f, 0x9c / 255f, 255 / 255f);
							break;
						case 2:
							heroNameLabel.effectColor = new Color(0x3a / 255f, 0x9d / 255f, 255 / 255f, 255 / 255f);
							heroNameLabel.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
							break;
						case 1:
							heroNameLabel.effectColor = new Color(0x0a / 255f, 0x8d / 255f, 0x0b / 255f, 255 / 255f);
							heroNameLabel.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
							break;
						default:
							heroNameLabel.effectColor = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
							heroNameLabel.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
							break;
					}
					heroNameLabel.text = randomEvent.hero.NameText;

					//寻到武将选中:有武将【xxx】出现
                    //寻到武将武将刷新:有武将【xxx】出现，是否升级？
					//寻到武将升级选中：武将【xxx】已被你选中，武将升级成功
					if (randomEvent.heroState == 0)
					{
						// heroState 0 shows a message without format arguments; any value other
						// than 0 or 1 reaches the upgrade branch below.
						int rIndexOwn = RandomTool.IntRange(1, Constant.LOC_EVENT_HERO_OWN_MAX_NUMBER);
						eventLabel.text = LocalizationTool.GetText(string.Format("event_hero_own_{0}", rIndexOwn));
					}
					else if (randomEvent.heroState == 1)
					{
						int rIndexGet = RandomTool.IntRange(1, Constant.LOC_EVENT_HERO_GET_MAX_NUMBER);
						string heroNameGet = randomEvent.hero.NameText;
						string cityNameGet = string.Empty;
						// {0} receives the hero name and {1} cityNameGet.
						eventLabel.text = string.Format(LocalizationTool.GetText(string.Format("event_hero_get_{0}", rIndexGet)), heroNameGet, cityNameGet);
					}
					else
					{
						// Reached for heroState 2 and every other value besides 0 and 1; only the
						// hero name is passed.
						int rIndexUpgrade = RandomTool.IntRange(1, Constant.LOC_EVENT_HERO_UPGRADE_MAX_NUMBER);
						string heroNameUp = randomEvent.hero.NameText;
						eventLabel.text = string.Format(LocalizationTool.GetText(string.Format("event_hero_upgrade_{0}", rIndexUpgrade)), heroNameUp);
					}
					break;
				case RandomEventType.FindRobber:
					{
						sfxClipName = sfxClipName.sfx_gain_nothing;
						heroTexture.gameObject.SetActive(false);
						resourceSprite.gameObject.SetActive(true);

						// Robber, MTGreed, Hammer, Discount, KillRobber, GetTask and SecretShop
						// icons follow the sprite naming resource_{numeric id}, the same names the
						// slot machine nodes use for these items.
						resourceSprite.spriteName = string.Format("resource_{0}", (int)ResourceId.Robber);
						resourceSprite.MakePixelPerfect();

						int rIndexRobber = RandomTool.IntRange(1, Constant.LOC_EVENT_ROBBER_MAX_NUMBER);
						eventLabel.text = LocalizationTool.GetText(string.Format("event_bandit_{0}", rIndexRobber));
					}
					break;
				case RandomEventType.Nothing:
					{
						sfxClipName = sfxClipName.sfx_gain_nothing;
						heroTexture.gameObject.SetActive(false);
						resourceSprite.gameObject.SetActive(true);

						// Nothing uses its own sprite at normal scale instead of the doubled icon
						// of the other cases.
						resourceSprite.spriteName = "tiger_machine_node_nothing";
						resourceSprite.transform.parent.localScale = Vector3.one;
						resourceSprite.MakePixelPerfect();

						int rIndexNothing = RandomTool.IntRange(1, Constant.LOC_EVENT_NOTHING_MAX_NUMBER);
						eventLabel.text = LocalizationTool.GetText(string.Format("event_nothing_{0}", rIndexNothing));
					}
					break;
				case RandomEventType.CrazyCollect:
					{
						sfxClipName = sfxClipName.sfx_gain_resource;
						heroTexture.gameObject.SetActive(false);
						resourceSprite.gameObject.SetActive(true);
						resourceSprite.spriteName = string.Format("resource_{0}", (int)ResourceId.MTGreed);
						resourceSprite.MakePixelPerfect();

						int rIndexCollection = RandomTool.IntRange(1, Constant.LOC_EVENT_COLLECTION_MAX_NUMBER);
						eventLabel.text = LocalizationTool.GetText(string.Format("event_collection_{0}", rIndexCollection));
					}
					break;
				case RandomEventType.FinishBuild:
					{
						sfxClipName = sfxClipName.sfx_gain_resource;
						heroTexture.gameObject.SetActive(false);
						resourceSprite.gameObject.SetActive(true);
						resourceSprite.spriteName = string.Format("resource_{0}", (int)ResourceId.Hammer);
						resourceSprite.MakePixelPerfect();

						int rIndexComplete = RandomTool.IntRange(1, Constant.LOC_EVENT_COMPLETE_MAX_NUMBER);
						eventLabel.text = LocalizationTool.GetText(string.Format("event_complete_{0}", rIndexComplete));
					}
					break;
				case RandomEventType.ShopDiscount:
					{
						sfxClipName = sfxClipName.sfx_gain_resource;
						heroTexture.gameObject.SetActive(false);
						resourceSprite.gameObject.SetActive(true);
						resourceSprite.spriteName = string.Format("resource_{0}", (int)ResourceId.Discount);
						resourceSprite.MakePixelPerfect();

						int rIndexShop = RandomTool.IntRange(1, Constant.LOC_EVENT_DISCOUNT_MAX_NUMBER);
						eventLabel.text = LocalizationTool.GetText(string.Format("event_market_{0}", rIndexShop));
						// Unlike the other cases, assigning a ShopDiscount event changes other UI:
						// the market is flagged for a free refresh and the city shows the market
						// dot, so assigning such an event again repeats both calls.
						UISystem.Instance.marketUI.ReadyToRefreshShopFreely(true);
						UISystem.Instance.cityUI.ShowMarketDot(true);
					}
					break;
				case RandomEventType.KillRobber:
					{
						sfxClipName = sfxClipName.sfx_gain_resource;
						heroTexture.gameObject.SetActive(false);
						resourceSprite.gameObject.SetActive(true);
						resourceSprite.spriteName = string.Format("resource_{0}", (int)ResourceId.KillRobber);
						resourceSprite.MakePixelPerfect();

						// A boss robber is not counted: RobberCount 3 with a boss gives 2 and the
						// knight-errant text, while RobberCount 1 with a boss gives 0 and the
						// nothing text instead.
						int robberCount = UISystem.Instance.cityUI.RobberCount - (Robber.hasBoss ? 1 : 0);
						if (robberCount > 0)
						{
							int rIndexKillRobber = RandomTool.IntRange(1, Constant.LOC_EVENT_KILL_ROBBER_MAX_NUMBER);
							eventLabel.text = LocalizationTool.GetText(string.Format("event_knighterrant_{0}", rIndexKillRobber));
						}
						else
						{
							int rIndexNothing = RandomTool.IntRange(1, Constant.LOC_EVENT_NOTHING_MAX_NUMBER);
							eventLabel.text = LocalizationTool.GetText(string.Format("event_nothing_{0}", rIndexNothing));
						}
					}
					break;
				case RandomEventType.GetTask:
					heroTexture.gameObject.SetActive(false);
					resourceSprite.gameObject.SetActive(true);

					// With a task already present the card looks like the Nothing case, with the
					// nothing sprite, scale 1 and a nothing message, yet still plays the resource
					// sound.
					if (randomEvent.taskExist)
					{
						sfxClipName = sfxClipName.sfx_gain_resource;
						resourceSprite.spriteName = "tiger_machine_node_nothing";
						resourceSprite.transform.parent.localScale = Vector3.one;

						int rIndexNothing = RandomTool.IntRange(1, Constant.LOC_EVENT_NOTHING_MAX_NUMBER);
						eventLabel.text = LocalizationTool.GetText(string.Format("event_nothing_{0}", rIndexNothing));
					} else
					{
						sfxClipName = sfxClipName.sfx_gain_resource;
						resourceSprite.spriteName = string.Format("resource_{0}", (int)ResourceId.GetTask);

						int rIndexComplete = RandomTool.IntRange(1, Constant.LOC_EVENT_COMPLETE_MAX_NUMBER);
						// The task message takes its index range from the COMPLETE variant count.
						eventLabel.text = LocalizationTool.GetText(string.Format("event_task_{0}", rIndexComplete));
					}

					// Called once after either branch, so it sizes whichever sprite was set.
					resourceSprite.MakePixelPerfect();
					break;
                case RandomEventType.GetProp:
			    {
                    sfxClipName = sfxClipName.sfx_gain_resource;
                    heroTexture.gameObject.SetActive(false);
                    resourceSprite.gameObject.SetActive(true);
                    // Icon and name come from randomEvent.prop; the message gets the prop name and
                    // itemAddCount.
                    resourceSprite.spriteName = randomEvent.prop.SpriteNameText;
					resourceSprite.MakePixelPerfect();

					//资源名称
					string propName = randomEvent.prop.NameText;
					int rIndexGetProp = RandomTool.IntRange(1,
						Constant.LOC_EVENT_PROP_GET_MAX_NUMBER);
					eventLabel.text = string.Format(LocalizationTool.GetText(string.Format(
							"event_prop_get_{0}", rIndexGetProp)),
						propName, randomEvent.itemAddCount);
                    break;
			    }
                case RandomEventType.SecretShopShow:
                {
                    sfxClipName = sfxClipName.sfx_gain_resource;
                    heroTexture.gameObject.SetActive(false);
                    resourceSprite.gameObject.SetActive(true);

                    resourceSprite.spriteName = string.Format("resource_{0}", (int)ResourceId.SecretShop);
                    resourceSprite.MakePixelPerfect();

                    int index = RandomTool.IntRange(1, Constant.LOC_EVENT_SECRET_SHOP_MAX_NUMBER);
                    eventLabel.text = LocalizationTool.GetText(string.Format("event_secret_shop_{0}", index));
                    break;
                }
			}
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		heroLevelUpVFX.gameObject.SetActive(false);

		// ShowEnd is bound to the show-end event of the UIAnimation on this same object, so that
		// component must be present.
		GetComponent<UIAnimation>().Event_ShowEnd += ShowEnd;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

    void OnEnable()
    {
        // Plays the sound picked by the last assignment each time the card is enabled; with no
        // assignment yet, or a type the switch does not handle, it stays 0 and nothing plays.
        if (sfxClipName != 0)
        {
            SoundSystem.Instance.PlayUISFX(sfxClipName);
        }
    }

    void ShowEnd()
	{

		if (randomEvent.type == RandomEventType.FindHero    //遇到了新武将
			&& randomEvent.heroState == 2)
		{
		}
	}
}
