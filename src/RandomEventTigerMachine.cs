/*
 * Runs a slot machine whose reels show resources and special event items unlocked at the current
 * city level. Init and every city level change rebuild the reels, pooling node objects under
 * recycle and recording in resourceOrderDict the row index of each id. StartRoll sets per-reel run
 * timers and the wanted results; Update scrolls each reel until its timer runs out, then snaps it
 * and starts an ease-out tween that OnTweenValueUpdate turns into scroll movement so the reel
 * stops on its result row. The last reel's tween end raises Event_RollEnd, and HideAfterDelay
 * later closes the machine, undoes the win highlight and raises Event_Close.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using GOLib.Tool;
using SLGSanGuo.DataClass;
using LuaFramework;

//赌机，为了效果性能加强，所有资源都要用预加载预先存储，重复cg  性能惊人
public class RandomEventTigerMachine : MonoBehaviour
{
    /// <summary>
    /// Raised once per roll, when the last reel's stopping tween finishes.
    /// </summary>
    public Action Event_RollEnd;
    //成功关闭后的回调
    public Action Event_Close;

    public UIScrollView[] slotScrollViews;
    public UIGrid[] slotGrids;
    public UIClose closeScript;
    public GameObject starVFX;
    public GameObject[] tailVFXs;
    public Holoville.HOTween.Path.HOPath[] tailPaths;

    /// <summary>
    /// Parent for pooled nodes while they are off the reels.
    /// </summary>
    public Transform recycle;

    /// <summary>
    /// Row height in scroll units: every position below is a row count times this value.
    /// </summary>
    private int nodeSize = 100;
    private float basicStopTime = 0.5f;
    private float slotStopDelay = 1f;
    /// <summary>
    /// Scroll offset applied on each Update while a reel runs; also used to work out how far the
    /// stopping tween rolls.
    /// </summary>
    private float basicScrollSpeed = -30f;
    /// <summary>
    /// Multiplies runTime in StartRoll; SetFastRollMode switches it between 1 and 0.3.
    /// </summary>
    private float runSpeedFactor = 1f;
    //从赌机运行结束到出结果所拉伸的时间
    private float[] slotRunTimers;
    /// <summary>
    /// Set by the run loop when a reel's timer expires and cleared by the stop loop in the same
    /// Update, so each reel's stop sequence starts once.
    /// </summary>
    private bool[] slotEndRolls;
    private bool isStartRoll;
    /// <summary>
    /// One node list per reel, in row order; there are three lists, so slotGrids must hold at most
    /// three grids.
    /// </summary>
    private List<GameObject>[] slotItems = new List<GameObject>[3] { new List<GameObject>(), new List<GameObject>(), new List<GameObject>() };
    private ResourceId[] slotResults;
    private float slotSpeedFactor;
    private GameObject nodePrefab;
    /// <summary>
    /// Maps each id on the reels to its row index, which is the same on every reel; rebuilt
    /// together with the reels.
    /// </summary>
    private Dictionary<ResourceId, int> resourceOrderDict;
    /// <summary>
    /// Last tween value applied to each reel, so OnTweenValueUpdate moves only by the difference.
    /// </summary>
    private float[] slotMoveRelatives;
    /// <summary>
    /// Pool of nodes taken off the reels; GenerateItem takes from its end.
    /// </summary>
    private List<GameObject> recycledItems = new List<GameObject>(200);

    void Update()
    {
        if (isStartRoll)
        {
            int scrollViewIndex = 0;
            foreach (UIScrollView scrollView in slotScrollViews)
            {
                // Each reel scrolls until its own timer runs out; they stop in index order because
                // StartRoll gives each later reel slotStopDelay more time.
                if (slotRunTimers[scrollViewIndex] > 0f)
                {
                    scrollView.MoveRelative(new Vector3(0, basicScrollSpeed * (1 + slotSpeedFactor * scrollViewIndex), 0));
                    slotRunTimers[scrollViewIndex] -= Time.deltaTime;
                    if (slotRunTimers[scrollViewIndex] <= 0)
                    {
                        slotEndRolls[scrollViewIndex] = true;
                        // Rolling ends when the last reel expires, which works because that reel
                        // always has the longest timer.
                        if (scrollViewIndex == slotScrollViews.Length - 1)
                        {
                            isStartRoll = false;
                        }
                    }
                }
                ++scrollViewIndex;
            }
        }

        for (int i = 0; i < slotScrollViews.Length; ++i)
        {
            if (slotEndRolls[i])
            {
                slotEndRolls[i] = false;
                // Example with slotSpeedFactor 0: rollWayItemCount = |(-30)*30*0.5/100| = 4 after
                // truncation, so with 10 rows and a result at row 8 the snap target is (8+4)%10 =
                // 2, and the tween then rolls the reel 4 more rows, -400 units.
                int resultEndPosIndex = resourceOrderDict[slotResults[i]];
                //根据调节的速度改变动画时长
                float basicScrollSpeedNew = basicScrollSpeed * (1 + slotSpeedFactor * i);
                float stopTimeRate = basicStopTime * (1 + slotSpeedFactor * i);
                int rollWayItemCount = (int)Mathf.Abs(basicScrollSpeedNew * 30 * stopTimeRate / nodeSize);
                //修正出现的位置
                int resultIndex = resultEndPosIndex + rollWayItemCount;
                resultIndex %= resourceOrderDict.Count;

                // Counts the full passes over all rows that the clip has already scrolled, so the
                // target is computed within the current pass.
                int clipOffsetRoundIndex = Mathf.RoundToInt(-slotScrollViews[i].panel.clipOffset.y / nodeSize);
                int clipOffsetRollLoopCount = clipOffsetRoundIndex / resourceOrderDict.Count;

                Vector2 posVector = new Vector2(0, -(resourceOrderDict.Count - resultIndex - clipOffsetRollLoopCount * resourceOrderDict.Count) * nodeSize);                
                // The target is combined with the current clip offset because MoveRelative takes a
                // displacement, not a position.
                Vector2 offset = posVector + slotScrollViews[i].panel.clipOffset;
                slotScrollViews[i].MoveRelative(offset);
                // Resets the tween bookkeeping so the new tween's first update moves by its value
                // from 0.
                slotMoveRelatives[i] = 0;

                //滚轮滚动  最终确定结果动画效果：缓动 晃动
                TweenValue tween = TweenValue.Begin(slotGrids[i].gameObject, stopTimeRate, -rollWayItemCount * nodeSize);
                tween.from = 0;
                tween.method = UITweener.Method.EaseOut;
                EventDelegate.Add(tween.onUpdate, OnTweenValueUpdate);
                // The finish handler is added one-shot; the update handler is added plainly and
                // removed in OnTweenValueFinished.
                EventDelegate.Add(tween.onFinished, OnTweenValueFinished, true);
                // 滚动、拉动停止
            }
        }
    }

    public void Init()
    {
        // Init leaves the machine hidden; StartRoll shows it.
        gameObject.SetActive(false);

        if (nodePrefab == null)
        {
            // The node prefab is loaded only on the first Init.
            nodePrefab = Resources.Load("Prefab/RandomEventTigerMachineNode") as GameObject;
        }

        resourceOrderDict = new Dictionary<ResourceId, int>(GameSystem.Resources.Count);
        // These arrays are sized from slotScrollViews, so slotGrids and the results passed to
        // StartRoll are expected to have the same count.
        slotMoveRelatives = new float[slotScrollViews.Length];
        slotRunTimers = new float[slotScrollViews.Length];
        slotEndRolls = new bool[slotScrollViews.Length];
        starVFX.SetActive(false);

        // A second Init returns the nodes of the first to the pool before the reels are built.
        RecycleAllItem();
        GenerateItem();

        // When the city level changes, the reel contents change, so all nodes are returned to the
        // pool and the reels are rebuilt. The handler is held once however often Init runs.
        City.Instance.Event_LevelChanged -= CityLevelChanged;
        City.Instance.Event_LevelChanged += CityLevelChanged;
    }

    private void CityLevelChanged()
    {
        RecycleAllItem();
        GenerateItem();
    }

    void OnDestroy()
    {
        City.Instance.Event_LevelChanged -= CityLevelChanged;
    }

    private void RecycleAllItem()
    {
        resourceOrderDict.Clear();

        foreach (List<GameObject> items in slotItems)
        {
            foreach (GameObject item in items)
            {
                // Nodes stay alive under recycle, so a rebuild reuses them instead of
                // instantiating new ones.
                item.transform.parent = recycle;
            }
            recycledItems.AddRange(items);
            items.Clear();
        }
    }


    //添加赌机显示项
    private void GenerateItem()
    {
        //放入赌机各个项
        int index = 0;
        int startIndex;

        foreach (Resource resourceData in GameSystem.Resources.Values)
        {
            // Only resources unlocked at the current city level and either pickable, with a
            // positive weight, or Civilian become rows.
            if (resourceData.ResourceData.CityLevel <= City.CityLevel)
            {
                if (resourceData.ResourceData.PickupWeight > 0 || resourceData.Id == ResourceId.Civilian)
                {
                    // Dictionary.Add throws on a repeated id, so an id may qualify only once
                    // across both passes.
                    resourceOrderDict.Add(resourceData.Id, index);
                    startIndex = 0;
                    foreach (UIGrid grid in slotGrids)
                    {
                        GameObject item = null;
                        // A pooled node is reparented and its scale reset; otherwise a new child
                        // is made from the prefab.
                        if (recycledItems.Count > 0)
                        {
                            item = recycledItems[recycledItems.Count - 1];
                            recycledItems.RemoveAt(recycledItems.Count - 1);

                            item.transform.parent = grid.transform;
                            item.transform.localScale = Vector3.one;
                        }
                        else
                        {
                            item = NGUITools.AddChild(grid.gameObject, nodePrefab);
                        }

                        RandomEventTigerMachineNode node = item.GetComponent<RandomEventTigerMachineNode>();
                        // Two-digit names, e.g. row 7 gives 07.node, let SortAlphabetically at the
                        // end order nodes by row index for up to 100 rows.
                        item.name = string.Format("{0:D2}.node", index);
                        if (resourceData.Id == ResourceId.Civilian)
                        {
                            // Civilian rows show a hero image instead of the resource sprite.
                            node.NodeSpriteName = "tiger_machine_node_hero";
                        }
                        else
                        {
                            node.NodeSpriteName = resourceData.SpriteNameText;
                            
                        }
                        slotItems[startIndex].Add(item);
                        startIndex++;
                    }
                    index++;
                }
            }
        }

        // Special event rows follow the resource rows; each is gated by the city level of its
        // event data and drawn as resource_{numeric id}.
        Dictionary<ResourceId, RandomEventType> otherItemDict = new Dictionary<ResourceId, RandomEventType>();
        otherItemDict.Add(ResourceId.Robber, RandomEventType.FindRobber);             //贼
        otherItemDict.Add(ResourceId.Hammer, RandomEventType.FinishBuild);            //瞬间建造
        otherItemDict.Add(ResourceId.Discount, RandomEventType.ShopDiscount);           //商店刷新
        otherItemDict.Add(ResourceId.KillRobber, RandomEventType.KillRobber);      //消灭猖兵
        otherItemDict.Add(ResourceId.GetTask, RandomEventType.GetTask);        //获取任务
        otherItemDict.Add(ResourceId.SecretShop, RandomEventType.SecretShopShow);

        foreach (ResourceId resourceId in otherItemDict.Keys)
        {
            EventData eventData = DataManager.GetEventData(otherItemDict[resourceId]);
            if (eventData.CityLevel <= City.CityLevel)
            {
                resourceOrderDict.Add(resourceId, index);
                startIndex = 0;
                foreach (UIGrid grid in slotGrids)
                {
                    GameObject item = null;
                    if (recycledItems.Count > 0)
                    {
                        item = recycledItems[recycledItems.Count - 1];
                        recycledItems.RemoveAt(recycledItems.Count - 1);

                        item.transform.parent = grid.transform;
                        item.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        item = NGUITools.AddChild(grid.gameObject, nodePrefab);
                    }

                    RandomEventTigerMachineNode node = item.GetComponent<RandomEventTigerMachineNode>();
                    item.name = string.Format("{0:D2}.node", index);
                    node.NodeSpriteName = string.Format("resource_{0}", (int)resourceId);
                    slotItems[startIndex].Add(item);
                    startIndex++;
                }
                index++;
            }
        }

        int gridIndex = 0;
        foreach (UIGrid grid in slotGrids)
        {
            // After the node set changes, each grid is laid out again and its scroll view's bounds
            // and position refreshed before the wrap content sorts its children.
            grid.Reposition();
            slotScrollViews[gridIndex].panel.Invalidate(true);
            slotScrollViews[gridIndex].InvalidateBounds();
            slotScrollViews[gridIndex].ResetPosition();
            grid.GetComponent<UIWrapContent>().SortAlphabetically();
            gridIndex++;
        }
    }

    public void StartRoll(ResourceId[] slotResults, float runTime)
    {
        gameObject.SetActive(true);
        transform.localScale = Vector3.one;
        int slotIndex = 0;
        foreach (UIScrollView scrollView in slotScrollViews)
        {
            scrollView.ResetPosition();
            // Each reel starts at its own random row offset.
            RandomScrollViewPos(scrollView);
            // Later reels run longer: runTime 2 gives timers 2, 3 and 4 in normal mode and 0.6,
            // 1.1 and 1.6 in fast mode.
            slotRunTimers[slotIndex] = runTime * runSpeedFactor + slotIndex * slotStopDelay;
            slotEndRolls[slotIndex] = false;
            ++slotIndex;
        }

        isStartRoll = true;
        // Each result must be a key of resourceOrderDict, since Update, PlayBigPrizeVFX2 and
        // HideAfterDelay look it up.
        this.slotResults = slotResults;
    }
	
	/// <summary>
	/// 大型奖励特效1
	/// </summary>
	public void PlayBigPrizeVFX1()
	{
		starVFX.SetActive(true);
	}
	
	/// <summary>
	/// 大型奖励特效2
	/// </summary>
	public void PlayBigPrizeVFX2()
	{
		int index = 0;
		foreach(ResourceId resId in slotResults)
		{
			int order = resourceOrderDict[resId];
			// Pulses each reel's result node between scale 1 and 1.2 in ping-pong until
			// HideAfterDelay removes the tween.
			TweenScale tween = TweenScale.Begin(slotItems[index][order], 0.25f, Vector3.one * 1.2f);
			tween.from = Vector3.one;
			tween.style = UITweener.Style.PingPong;
			index++;
		}

    }

    private void RandomScrollViewPos(UIScrollView scrollView)
    {
        // The row count is random and bounded by the number of rows on the first reel.
        int rowNum = RandomTool.IntRange(0, slotItems[0].Count);
        scrollView.MoveRelative(new Vector3(0, -rowNum * nodeSize, 0));
    }

    void OnTweenValueUpdate()
    {
        int gridIndex = 0;
        foreach (var grid in slotGrids)
        {
            // The tween runs on a grid object, so its position among slotGrids gives the reel
            // index.
            if (grid.gameObject == UITweener.current.gameObject)
            {
                break;
            }
            ++gridIndex;
        }

        float tweenValue = (UITweener.current as TweenValue).value;

        // Applying only the change since the last update makes the reel's total extra movement
        // equal the tween value, e.g. values 0, -150, -400 move it by -150, then -250.
        float moveDelta = tweenValue - slotMoveRelatives[gridIndex];
        slotMoveRelatives[gridIndex] = tweenValue;
        slotScrollViews[gridIndex].MoveRelative(new Vector3(0, moveDelta, 0));
    }

    void OnTweenValueFinished()
    {
        int gridIndex = 0;
        foreach (var grid in slotGrids)
        {
            if (grid.gameObject == UITweener.current.gameObject)
            {
                if (gridIndex == slotScrollViews.Length - 1
                    && Event_RollEnd != null)
                {
                    // Only the last reel's finish raises Event_RollEnd; the machine sound below
                    // plays for every reel.
                    Event_RollEnd();
                }
                break;
            }
            ++gridIndex;
        }

        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_tiger_machine);

        // Removed here because the update handler was added without the one-shot flag.
        EventDelegate.Remove((UITweener.current as TweenValue).onUpdate, OnTweenValueUpdate);
    }

    public void HideAfterDelay(float delay)
    {
        // The tween's value is not read; it only serves as a delay timer on the machine's own
        // object.
        TweenValue tween = TweenValue.Begin(gameObject, delay, 1);
        tween.from = 0;
        EventDelegate.Add(tween.onFinished, () =>
        {
            closeScript.Close();
            starVFX.SetActive(false);
            int gridIndex = 0;
            foreach (ResourceId resId in slotResults)
            {
                int order = resourceOrderDict[resId];
                // Only nodes that got a TweenScale from PlayBigPrizeVFX2 are reset to scale 1.
                TweenScale tweenScale = slotItems[gridIndex][order].GetComponent<TweenScale>();
                if (tweenScale != null)
                {
                    DestroyImmediate(tweenScale);
                    slotItems[gridIndex][order].transform.localScale = Vector3.one;
                }
                ++gridIndex;
            }

            if (Event_Close != null)
            {
                Event_Close();
            }
        }, true);
    }

    /// <summary>
    /// Takes effect on the next StartRoll, which reads both values.
    /// </summary>
    public void SetFastRollMode(bool isFast)
    {
        if (isFast)
        {
            slotStopDelay = 0.5f;
            runSpeedFactor = 0.3f;
        }
        else
        {
            slotStopDelay = 1f;
            runSpeedFactor = 1f;
        }
    }
}
