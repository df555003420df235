using UnityEngine;


[SLua.CustomLuaClass]
public static class StatusBarManager
{
	/// <summary>
	/// Sets the bar state; showing also applies the style and a fixed colour.
	/// </summary>
	public static void Show(bool isShow,int style)
	{
		if (isShow)
		{
			AndroidStatusBar.statusBarState = AndroidStatusBar.States.Visible;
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
		AndroidStatusBar.style = style;
	}

	public static void BarAnim(int anim)
	{
		
	}
}
