/*
 * Gives Lua the static AudioUtils recording helpers. The AudioClip pushed by BeginRecord is a Lua
 * value that SaveWavFile and ConvertAudioClipToPCM16 accept back at index 1. A clip can therefore
 * pass from recording to saving or conversion entirely through Lua.
 */
using System;
using SLua;
using UnityEngine;

[UnityEngine.Scripting.Preserve]
public class Lua_AudioUtils : LuaObject {

	public Lua_AudioUtils() {
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int constructor(IntPtr l) {
		try {
			AudioUtils a = new AudioUtils();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int BeginRecord_s(IntPtr l) {
		try {
			AudioClip a = AudioUtils.BeginRecord();
			pushValue(l, true);
			pushValue(l, a);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int EndRecord_s(IntPtr l) {
		try {
			AudioUtils.EndRecord();
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int SaveWavFile_s(IntPtr l) {
		try {
			AudioClip a;
			// The clip is read from index 1 and the target path string from index 2; Lua gets back
			// only the status flag.
			checkType(l, 1, out a);
			string b;
			checkType(l, 2, out b);
			AudioUtils.SaveWavFile(a, b);
			pushValue(l, true);
			return 1;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	[UnityEngine.Scripting.Preserve]
	public static int ConvertAudioClipToPCM16_s(IntPtr l) {
		try {
			AudioClip a;
			checkType(l, 1, out a);
			// The PCM16 byte array is returned as the second value, after the true status.
			byte[] b = AudioUtils.ConvertAudioClipToPCM16(a);
			pushValue(l, true);
			pushValue(l, b);
			return 2;
		} catch(Exception e) {
			return error(l, e);
		}
	}

	[UnityEngine.Scripting.Preserve]
	public static void reg(IntPtr l) {
		getTypeTable(l, "AudioUtils");
		addMember(l,BeginRecord_s);
		addMember(l,EndRecord_s);
		addMember(l,SaveWavFile_s);
		addMember(l,ConvertAudioClipToPCM16_s);
		// A constructor is registered, so Lua can also create AudioUtils instances.
		createTypeMetatable(l, constructor, typeof(AudioUtils));
	}
}
