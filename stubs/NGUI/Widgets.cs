// Stand-in for the NGUI library's widgets (NGUI is not served): they keep what they would draw.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public int width = 100;
    public int height = 100;

    public float alpha { get { return color.a; } set { color.a = value; } }

    // There is no art to take a native size from: the size stays.
    public void MakePixelPerfect() { }
}

public class UISprite : UIWidget
{
    public string spriteName;

    public UIAtlas atlas { get; set; }
}

public class UILabel : UIWidget
{
    public string text = "";
    public Color effectColor = new Color(0f, 0f, 0f, 1f);
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIAtlas : MonoBehaviour { }

public class UIPanel : MonoBehaviour
{
    public Vector2 clipOffset;

    // Nothing is drawn, so there is nothing to rebuild.
    public void Invalidate(bool includeChildren) { }
}

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.SetActive(true);
        return go;
    }
}

public static class RealTime
{
    public static float deltaTime { get { return Time.deltaTime; } }
}
