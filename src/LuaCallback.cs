/*
 * Wraps a Lua function with an optional table that, when present, is passed as the first argument,
 * as in a self call. Call does nothing when the function is null. Both Equal overloads compare the
 * function and the table by reference.
 */
using SLua;

/// <summary>
/// LuaCallback
/// </summary>
[CustomLuaClass]
public class LuaCallback
{
    private LuaTable _tb;
    private LuaFunction _func;

    public LuaCallback(LuaFunction func)
    {
        _tb = null;
        _func = func;
    }

    public LuaCallback(LuaFunction func, LuaTable tb)
    {
        _tb = tb;
        _func = func;
    }

    public void Call(params object[] arg)
    {
        if (_func == null)
        {
            return;
        }

        if (_tb == null)
        {
            _func.call(arg);
        }
        else
        {
            _func.call(_tb, arg);
        }
    }

    public bool Equal(LuaFunction func, LuaTable tb)
    {
        if (_tb == tb && _func == func)
        {
            return true;
        }
        
        return false;
    }

    public bool Equal(LuaCallback callback)
    {
        if (_tb == callback._tb && _func == callback._func)
        {
            return true;
        }

        return false;
    }
}
