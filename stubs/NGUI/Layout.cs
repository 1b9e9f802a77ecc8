// Stand-in for the NGUI library's lists and scrolling: rows are laid out downward, one under another.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // The content moves by relative; the panel's clip offset moves the other way.
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        panel.clipOffset -= new Vector2(relative.x, relative.y);
    }

    public void ResetPosition()
    {
        MoveRelative(panel.clipOffset);
    }

    // Nothing is drawn, so there are no bounds to measure.
    public void InvalidateBounds() { }
}

public class UIGrid : MonoBehaviour
{
    public float cellHeight = 100f;

    public void Reposition()
    {
        int i = 0;
        foreach (Transform t in transform)
        {
            if (t.gameObject.activeSelf) { t.localPosition = new Vector3(0f, -cellHeight * i++, 0f); }
        }
    }
}

public class UITable : MonoBehaviour
{
    public enum Sorting { None, Custom }

    public Sorting sorting = Sorting.None;
    public Comparison<Transform> onCustomSort;
    public bool repositionNow;

    public void Reposition()
    {
        List<Transform> rows = new List<Transform>();
        foreach (Transform t in transform)
        {
            if (t.gameObject.activeSelf) { rows.Add(t); }
        }
        if (sorting == Sorting.Custom && onCustomSort != null) { rows.Sort(onCustomSort); }
        for (int i = 0; i < rows.Count; i++) { rows[i].localPosition = new Vector3(0f, -100f * i, 0f); }
    }

    void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }
}

// Reuses its few children as the rows of a longer list: the row of real index r (0, -1, -2 ...
// downward) sits at y = r * itemSize. When minIndex != maxIndex, rows outside them are not used.
public class UIWrapContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public int itemSize = 100;
    public int minIndex = 0;
    public int maxIndex = 0;
    public OnInitializeItem onInitializeItem;
    List<Transform> items = new List<Transform>();

    public void SortBasedOnScrollMovement()
    {
        items = ByPosition();
        Lay(0);
    }

    public void SortAlphabetically()
    {
        items = Children().OrderBy(t => t.name, StringComparer.Ordinal).ToList();
        Lay(0);
    }

    // The game's own patch: sorts by position as above, but lays the rows out from the row now at
    // the top of the view, so that the list keeps its scroll.
    public void SortBaseOnScrollMovementAppropriately()
    {
        items = ByPosition();
        Lay(Top());
    }

    // Moves each row that left the view to the other end and initializes it there.
    public void WrapContent()
    {
        int top = Top(), n = items.Count;
        for (int i = 0; i < n; i++)
        {
            Transform t = items[i];
            if (!t || t.parent != transform) { continue; }
            int r = Mathf.RoundToInt(t.localPosition.y / itemSize), w = r;
            while (w > top) { w -= n; }
            while (w <= top - n) { w += n; }
            if (w != r && InRange(w))
            {
                t.localPosition = new Vector3(0f, w * itemSize, 0f);
                Init(t, i, w);
            }
        }
    }

    IEnumerable<Transform> Children()
    {
        return transform.children.Where(t => t.gameObject.activeSelf);
    }

    List<Transform> ByPosition()
    {
        return Children().OrderBy(t => -t.localPosition.y).ToList();
    }

    void Lay(int top)
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].localPosition = new Vector3(0f, (top - i) * itemSize, 0f);
            if (InRange(top - i)) { Init(items[i], i, top - i); }
        }
    }

    // The real index of the row at the top of the view of the panel above.
    int Top()
    {
        UIPanel p = (UIPanel)EngineHost.FindInParents(transform, typeof(UIPanel));
        return p ? Mathf.RoundToInt(p.clipOffset.y / itemSize) : 0;
    }

    bool InRange(int r)
    {
        return minIndex == maxIndex || (r >= minIndex && r <= maxIndex);
    }

    void Init(Transform t, int wrapIndex, int realIndex)
    {
        if (onInitializeItem != null) { onInitializeItem(t.gameObject, wrapIndex, realIndex); }
    }
}

// Springs a panel to a target position, a little more each frame.
public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 d = target - transform.localPosition;
        if (Mathf.Abs(d.x) + Mathf.Abs(d.y) + Mathf.Abs(d.z) > 0.5f)
        {
            d = d * Mathf.Clamp01(strength * Time.deltaTime);
        }
        else
        {
            enabled = false;
        }
        GetComponent<UIScrollView>().MoveRelative(d);
    }
}
