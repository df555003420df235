using UnityEngine;

// Acts on the activity's window, on Android's UI thread: the full-screen flag, the decor view's
// system UI flags and the status bar colour.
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
		set { runOnUiThread(() => getWindow().Call(value == States.Hidden ? "addFlags" : "clearFlags", FLAG_FULLSCREEN)); }
	}

	public static int style
	{
		set { runOnUiThread(() => getWindow().Call<AndroidJavaObject>("getDecorView").Call("setSystemUiVisibility", value)); }
	}

	public static int statusBarColor
	{
		set { runOnUiThread(() => getWindow().Call("setStatusBarColor", value)); }
	}

	private static void runOnUiThread(AndroidJavaRunnable action)
	{
		AppUtil.GetUnityActivity().Call("runOnUiThread", action);
	}

	private static AndroidJavaObject getWindow()
	{
		return AppUtil.GetUnityActivity().Call<AndroidJavaObject>("getWindow");
	}
}
