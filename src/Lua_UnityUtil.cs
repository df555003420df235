/*
 * Exposes the static helpers of UnityUtil to Lua through SLua. Every wrapper follows the same
 * path: it reads its arguments from the Lua stack by 1-based index with checkType, calls the
 * matching UnityUtil method, pushes true and then any results, and returns how many values it
 * pushed. Any exception is caught and handed to error instead. reg builds the Lua-side UnityUtil
 * table: it opens the type table, adds every wrapper, then creates the metatable with constructor.
 * Lua code can reach these functions only after reg has run on that state.
 */
using System;
using SLua;
using UnityEngine.Scripting;
using UObject = UnityEngine.Object;

/// <summary>
/// Preserve tells Unity's managed code stripping to keep this class even when no C# code refers to
/// it by name.
/// </summary>
[Preserve]
public class Lua_UnityUtil : LuaObject
{
    /// <summary>
    /// MonoPInvokeCallback lets ahead-of-time builds such as IL2CPP produce a native entry point,
    /// so the Lua runtime can call this static method through a LuaCSFunction pointer; each wrapper
    /// below carries the same two attributes.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int constructor(IntPtr l)
    {
        try
        {
            // UnityUtil is created with no arguments, and any values Lua passed to the constructor
            // are never read.
            var self = new UnityUtil();
            // The leading true is the success flag that comes before real results; the new
            // instance follows it, so the count returned is 2.
            pushValue(l, true);
            pushValue(l, self);
            return 2;
        }
        catch (Exception e)
        {
            // error reports the exception to Lua, and its return value is passed through unchanged
            // as this function's result count.
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int LoadRes_s(IntPtr l)
    {
        try
        {
            System.String arg0;
            // Argument 1 is read as a string. An exception thrown here by checkType, or later by
            // UnityUtil, lands in the catch below.
            checkType(l, 1, out arg0);
            // The result is declared as the base UnityEngine.Object, whereas InstRes below
            // declares a GameObject.
            UnityEngine.Object o = UnityUtil.LoadRes(arg0);
            pushValue(l, true);
            pushValue(l, o);
            return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int InstRes_s(IntPtr l)
    {
        try
        {
            System.String arg0;
            checkType(l, 1, out arg0);
            // Takes the same single string argument as LoadRes, but hands back a GameObject.
            UnityEngine.GameObject o = UnityUtil.InstRes(arg0);
            pushValue(l, true);
            pushValue(l, o);
            return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int IsEditorMode_s(IntPtr l)
    {
        try
        {
            // No arguments are read, so any values Lua passes are ignored; the two pushed values
            // are the flag and the boolean.
            System.Boolean o = UnityUtil.IsEditorMode();
            pushValue(l, true);
            pushValue(l, o);
            return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int LoadEditorRes_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.Type arg1;
			// Argument 2 is read as a System.Type and passed on together with the string from
			// argument 1.
			checkType(l, 2, out arg1);
			// ret is declared with var, so the pushValue overload is picked by C# from the return
			// type of LoadEditorRes at compile time; the same holds for every other var result in
			// this class.
			var ret = UnityUtil.LoadEditorRes(arg0, arg1);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int Copy_s(IntPtr l)
    {
        try
        {
			UnityEngine.GameObject arg0;
			// The generic checkType reads argument 1 as a GameObject.
			checkType<UnityEngine.GameObject>(l, 1, out arg0);
			var ret = UnityUtil.Copy(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int Find_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			UnityEngine.GameObject arg1;
			// The string comes first and the GameObject second, and Find receives them in that
			// same order.
			checkType<UnityEngine.GameObject>(l, 2, out arg1);
			var ret = UnityUtil.Find(arg0, arg1);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int FindCom_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			UnityEngine.GameObject arg1;
			checkType<UnityEngine.GameObject>(l, 2, out arg1);
			System.Type arg2;
			checkType(l, 3, out arg2);
			// FindCom takes the same two leading arguments as Find, plus a System.Type read from
			// index 3.
			var ret = UnityUtil.FindCom(arg0, arg1, arg2);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int AddChild_s(IntPtr l)
    {
        try
        {
			UnityEngine.GameObject arg0;
			checkType<UnityEngine.GameObject>(l, 1, out arg0);
			UnityEngine.GameObject arg1;
			checkType<UnityEngine.GameObject>(l, 2, out arg1);
			// AddChild returns nothing, so only the success flag is pushed and the count is 1. The
			// same pattern holds for every wrapper below that returns 1.
			UnityUtil.AddChild(arg0,arg1);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int LoadScene_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			// Argument 1 is passed straight to LoadScene, and nothing but the flag is pushed after
			// it.
			UnityUtil.LoadScene(arg0);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int IsTouchScreen_s(IntPtr l)
    {
        try
        {
            // No arguments are read; Lua gets the flag and then the boolean.
            System.Boolean o = UnityUtil.IsTouchScreen();
            pushValue(l, true);
            pushValue(l, o);
            return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetFirstTouchPos_s(IntPtr l)
    {
        try
        {
            // The position goes back as a Vector3, which pushValue converts for Lua.
            UnityEngine.Vector3 o = UnityUtil.GetFirstTouchPos();
            pushValue(l, true);
            pushValue(l, o);
            return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetLastTouchPos_s(IntPtr l)
    {
        try
        {
            // This follows the same shape as GetFirstTouchPos_s.
            UnityEngine.Vector3 o = UnityUtil.GetLastTouchPos();
            pushValue(l, true);
            pushValue(l, o);
            return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetAllTouchPos_s(IntPtr l)
    {
        try
        {
			UnityEngine.Vector3[] posArr;
			// posArr is filled through an out parameter. The return value is pushed first and the
			// array after it, so Lua receives three values: the flag, ret and posArr.
			var ret = UnityUtil.GetAllTouchPos(out posArr);
			pushValue(l, true);
			pushValue(l, ret);
			pushValue(l, posArr);
			return 3;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int SetLayer_s(IntPtr l)
    {
        try
        {
			// argc is the number of values on the Lua stack, which is the number of arguments Lua
			// passed. matchType uses it to test the arguments against the listed types, starting
			// at index 1.
			int argc = LuaDLL.lua_gettop(l);
			// The string overload is tested first, so any argument list that passes both tests
			// takes this branch and the int branch is never reached for it.
			if(matchType(l,argc,1,typeof(UnityEngine.GameObject),typeof(System.String)))
			{
				UnityEngine.GameObject arg0;
				checkType<UnityEngine.GameObject>(l, 1, out arg0);
				System.String arg1;
				checkType(l, 2, out arg1);
				UnityUtil.SetLayer(arg0,arg1);
				pushValue(l,true);
				return 1;
			}
			else if(matchType(l,argc,1,typeof(UnityEngine.GameObject),typeof(System.Int32)))
			{
				UnityEngine.GameObject arg0;
				checkType<UnityEngine.GameObject>(l, 1, out arg0);
				System.Int32 arg1;
				checkType(l, 2, out arg1);
				UnityUtil.SetLayer(arg0,arg1);
				pushValue(l,true);
				return 1;
			}
			// When neither overload matches, no exception is thrown. Instead false and a message
			// are pushed, so Lua sees a failed flag followed by text rather than a result.
			pushValue(l,false);
			LuaDLL.lua_pushstring(l,"No matched override function SetLayer to call");
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int SetRectTransformSize_s(IntPtr l)
    {
        try
        {
			UnityEngine.RectTransform arg0;
			checkType<UnityEngine.RectTransform>(l, 1, out arg0);
			UnityEngine.Vector2 arg1;
			// Argument 2 is read as a Vector2 by the non-generic checkType overload for that
			// struct.
			checkType(l, 2, out arg1);
			UnityUtil.SetRectTransformSize(arg0,arg1);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetRectTransformSize_s(IntPtr l)
    {
        try
        {
			UnityEngine.RectTransform arg0;
			checkType<UnityEngine.RectTransform>(l, 1, out arg0);
			// Reads from the same RectTransform argument that SetRectTransformSize_s writes to.
			var ret = UnityUtil.GetRectTransformSize(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetStreamAssetPath_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			// A string from argument 1 goes in and the value UnityUtil computes comes back;
			// GetDownloadPath_s below uses the same shape.
			var ret = UnityUtil.GetStreamAssetPath(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetDownloadPath_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			var ret = UnityUtil.GetDownloadPath(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetPlatformlaName_s(IntPtr l)
    {
        try
        {
            // No arguments are read; the returned string follows the flag.
            System.String o = UnityUtil.GetPlatformlaName();
            pushValue(l, true);
            pushValue(l, o);
            return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPWriteString_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.String arg1;
			checkType(l, 2, out arg1);
			// Two strings are read, at index 1 and index 2, and nothing is returned apart from the
			// flag. The other PPWrite wrappers differ only in the type they read at index 2.
			UnityUtil.PPWriteString(arg0,arg1);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPWriteInt_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.Int32 arg1;
			checkType(l, 2, out arg1);
			// Argument 2 is read as an Int32.
			UnityUtil.PPWriteInt(arg0,arg1);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPWriteFloat_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.Single arg1;
			checkType(l, 2, out arg1);
			// Argument 2 is read as a Single.
			UnityUtil.PPWriteFloat(arg0,arg1);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPWriteBool_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.Boolean arg1;
			checkType(l, 2, out arg1);
			// Argument 2 is read as a Boolean.
			UnityUtil.PPWriteBool(arg0,arg1);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPReadString_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.String arg1;
			checkType(l, 2, out arg1);
			// Unlike the PPWrite wrappers, this one also pushes UnityUtil's result after the flag,
			// so it returns 2. The PPRead wrappers below differ only in the type read at index 2.
			var ret = UnityUtil.PPReadString(arg0, arg1);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPReadInt_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.Int32 arg1;
			checkType(l, 2, out arg1);
			// Argument 2 is read as an Int32 and passed as the second parameter.
			var ret = UnityUtil.PPReadInt(arg0,arg1);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPReadFloat_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.Single arg1;
			checkType(l, 2, out arg1);
			// Argument 2 is read as a Single.
			var ret = UnityUtil.PPReadFloat(arg0,arg1);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int PPReadBool_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			System.Boolean arg1;
			checkType(l, 2, out arg1);
			// Argument 2 is read as a Boolean.
			var ret = UnityUtil.PPReadBool(arg0,arg1);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int ReadTextureBytes_s(IntPtr l)
    {
        try
        {
			UnityEngine.Texture arg0;
			checkType<UnityEngine.Texture>(l, 1, out arg0);
			System.String arg1;
			checkType(l, 2, out arg1);
			// Takes a Texture at index 1 and a string at index 2, then pushes whatever
			// ReadTextureBytes returns.
			var ret = UnityUtil.ReadTextureBytes(arg0, arg1);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int ScreenToAnchoredPos_s(IntPtr l)
    {
        try
        {
			UnityEngine.Camera arg0;
			checkType<UnityEngine.Camera>(l, 1, out arg0);
			UnityEngine.RectTransform arg1;
			checkType<UnityEngine.RectTransform>(l, 2, out arg1);
			UnityEngine.Vector3 arg2;
			checkType(l, 3, out arg2);
			// The three arguments are read in order: a Camera, a RectTransform and a Vector3
			// screen position. They are passed to UnityUtil in the same order.
			var ret = UnityUtil.ScreenToAnchoredPos(arg0,arg1,arg2);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int ScreenToWorldPos_s(IntPtr l)
    {
        try
        {
			UnityEngine.Camera arg0;
			checkType<UnityEngine.Camera>(l, 1, out arg0);
			UnityEngine.Transform arg1;
			checkType<UnityEngine.Transform>(l, 2, out arg1);
			UnityEngine.Vector3 arg2;
			checkType(l, 3, out arg2);
			// This has the same layout as ScreenToAnchoredPos_s, except that argument 2 is a plain
			// Transform.
			var ret = UnityUtil.ScreenToWorldPos(arg0,arg1,arg2);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int ScreenToLocalPos_s(IntPtr l)
    {
        try
        {
			UnityEngine.Camera arg0;
			checkType<UnityEngine.Camera>(l, 1, out arg0);
			UnityEngine.Transform arg1;
			checkType<UnityEngine.Transform>(l, 2, out arg1);
			UnityEngine.Vector3 arg2;
			checkType(l, 3, out arg2);
			// The arguments match ScreenToWorldPos_s: a Camera, a Transform and a Vector3.
			var ret = UnityUtil.ScreenToLocalPos(arg0,arg1,arg2);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int ViewportToWorldPos_s(IntPtr l)
    {
        try
        {
			UnityEngine.Camera arg0;
			checkType<UnityEngine.Camera>(l, 1, out arg0);
			UnityEngine.Transform arg1;
			checkType<UnityEngine.Transform>(l, 2, out arg1);
			UnityEngine.Vector3 arg2;
			checkType(l, 3, out arg2);
			// This has the same three-argument layout, with the Vector3 at index 3 passed as the
			// viewport position.
			var ret = UnityUtil.ViewportToWorldPos(arg0,arg1,arg2);
			pushValue(l,true);
			pushValue(l,ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int MergeTexture_s(IntPtr l)
    {
        try
        {
			UnityEngine.Texture2D arg0;
			checkType<UnityEngine.Texture2D>(l, 1, out arg0);
			UnityEngine.Texture2D arg1;
			checkType<UnityEngine.Texture2D>(l, 2, out arg1);
			int arg2;
			checkType(l, 3, out arg2);
			int arg3;
			checkType(l, 4, out arg3);
			bool arg4;
			checkType(l, 5, out arg4);
			// Five arguments are read: two Texture2D values, two ints and a bool, at indices 1 to
			// 5. They are passed to MergeTexture in that order, and the resulting Texture2D
			// follows the flag.
			UnityEngine.Texture2D o = UnityUtil.MergeTexture(arg0, arg1, arg2, arg3, arg4 );
			pushValue(l, true);
			pushValue(l, o);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetCopyBuffer_s(IntPtr l)
    {
        try
        {
			int arg0;
			checkType(l, 1, out arg0);
			// A single int is read from index 1.
			var ret = UnityUtil.GetCopyBuffer(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int SetCopyBuffer_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			// The string at index 1 is handed to SetCopyBuffer, and only the flag comes back.
			UnityUtil.SetCopyBuffer(arg0);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetNetworkState_s(IntPtr l)
    {
        try
        {
			// No arguments are read; the state value follows the flag.
			var ret = UnityUtil.GetNetworkState();
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetTextWidth_s(IntPtr l)
    {
        try
        {
			UnityEngine.UI.Text arg0;
			// Argument 1 must be a UnityEngine.UI.Text component.
			checkType<UnityEngine.UI.Text>(l, 1, out arg0);
			var ret = UnityUtil.GetTextWidth(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int GetClampSize_s(IntPtr l)
    {
        try
        {
			UnityEngine.Vector2 arg0;
			checkType(l, 1, out arg0);
			UnityEngine.Vector2 arg1;
			checkType(l, 2, out arg1);
			// Two Vector2 values are read from index 1 and index 2.
			var ret = UnityUtil.GetClampSize(arg0,arg1);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int TextureToTexture2D_s(IntPtr l)
    {
        try
        {
			UnityEngine.Texture arg0;
			checkType<UnityEngine.Texture>(l, 1, out arg0);
			// Takes one Texture and pushes whatever TextureToTexture2D returns.
			var ret = UnityUtil.TextureToTexture2D(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int HasPermission_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			// The string at index 1 is passed on, and the result follows the flag.
			var ret = UnityUtil.HasPermission(arg0);
			pushValue(l, true);
			pushValue(l, ret);
			return 2;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    [Preserve]
    static public int RequestPermission_s(IntPtr l)
    {
        try
        {
			System.String arg0;
			checkType(l, 1, out arg0);
			// Only the flag is pushed, so the count is 1.
			UnityUtil.RequestPermission(arg0);
			pushValue(l,true);
			return 1;
        }
        catch (Exception e)
        {
            return error(l, e);
        }
    }

    [Preserve]
    static public void reg(IntPtr l)
    {
        // The UnityUtil type table has to be open before addMember runs, because each addMember
        // call adds its function to that table.
        getTypeTable(l, "UnityUtil");
        // Each wrapper must be added here to be callable from Lua. A new _s method that is left
        // out of this list cannot be reached from Lua, even though it compiles.
        addMember(l, LoadRes_s);
        addMember(l, InstRes_s);
        addMember(l, IsEditorMode_s);
        addMember(l, LoadEditorRes_s);
        addMember(l, Copy_s);
        addMember(l, Find_s);
        addMember(l, FindCom_s);
        addMember(l, AddChild_s);
        addMember(l, LoadScene_s);
        addMember(l, IsTouchScreen_s);
        addMember(l, GetFirstTouchPos_s);
        addMember(l, GetLastTouchPos_s);
        addMember(l, GetAllTouchPos_s);
        addMember(l, SetLayer_s);
        addMember(l, SetRectTransformSize_s);
        addMember(l, GetRectTransformSize_s);
        addMember(l, GetStreamAssetPath_s);
        addMember(l, GetDownloadPath_s);
        addMember(l, GetPlatformlaName_s);
        addMember(l, PPWriteString_s);
        addMember(l, PPWriteInt_s);
        addMember(l, PPWriteFloat_s);
        addMember(l, PPWriteBool_s);
        addMember(l, PPReadString_s);
        addMember(l, PPReadInt_s);
        addMember(l, PPReadFloat_s);
        addMember(l, PPReadBool_s);
        addMember(l, ReadTextureBytes_s);
        addMember(l, ScreenToAnchoredPos_s);
        addMember(l, ScreenToWorldPos_s);
        addMember(l, ScreenToLocalPos_s);
        addMember(l, ViewportToWorldPos_s);
        addMember(l, MergeTexture_s);
        addMember(l, GetCopyBuffer_s);
        addMember(l, SetCopyBuffer_s);
        addMember(l, GetNetworkState_s);
        addMember(l, GetTextWidth_s);
        addMember(l, GetClampSize_s);
        addMember(l, TextureToTexture2D_s);
        addMember(l, HasPermission_s);
        addMember(l, RequestPermission_s);
        // This runs last and ties the collected members, the constructor wrapper and
        // typeof(UnityUtil) into the metatable. Moving it before the addMember calls would change
        // what Lua sees.
        createTypeMetatable(l, constructor, typeof(UnityUtil));
    }
}
