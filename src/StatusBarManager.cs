using UnityEngine;


[SLua.CustomLuaClass]
public static class StatusBarManager
{
	/// <summary>
	/// Only hiding sets the bar state. Showing applies the style and a fixed colour.
	/// </summary>
	public static void Show(bool isShow,int style)
	{
		if (isShow)
		{
			AndroidStatusBar.style = style;
			AndroidStatusBar.statusBarColor = 0xffffff;
		}
		else
		{
			AndroidStatusBar.statusBarState = AndroidStatusBar.States.Hidden;
		}
	}

	public static void BarStyle(int style)
	{
	}

	public static void BarAnim(int anim)
	{
		
	}
}
