using UnityEngine;

// Acts on the activity's window: the full-screen flag, the decor view's system UI flags and the
// status bar colour.
public static class AndroidStatusBar
{
	public enum States
	{
		Visible,
		Hidden,
	}

	const int FLAG_FULLSCREEN = 0x400;

	public static States statusBarState
	{
		set { getWindow().Call(value == States.Hidden ? "addFlags" : "clearFlags", FLAG_FULLSCREEN); }
	}

	public static int style
	{
		set { getWindow().Call<AndroidJavaObject>("getDecorView").Call("setSystemUiVisibility", value); }
	}

	public static int statusBarColor
	{
		set { getWindow().Call("setStatusBarColor", value); }
	}

	private static AndroidJavaObject getWindow()
	{
		return AppUtil.GetUnityActivity().Call<AndroidJavaObject>("getWindow");
	}
}
