using UnityEngine;
using Holoville.HOTween;
using SLGSanGuo.DataClass;
using LuaFramework;

public class RandomEventTigerMachineNode : MonoBehaviour {

	public UISprite nodeSprite;

	public string NodeSpriteName
	{
		get { return nodeSprite.spriteName; }
		set
		{
			// Each sprite change also resizes the sprite to its native pixel size.
			nodeSprite.spriteName = value;
			nodeSprite.MakePixelPerfect();
		}
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
