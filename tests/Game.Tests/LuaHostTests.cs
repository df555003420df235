/*
 * Starts LuaMgr and checks that Init reports progress 100 and completion before it returns. It
 * then runs Lua that writes, reads and concatenates PlayerPrefs strings, including non-ASCII text,
 * through UnityUtil.
 */
using UnityEngine;
using Xunit;

public class LuaHostTests : WorldTest
{
    [Fact]
    public void InitReachesFullProgressAndScriptsCallBoundFunctions()
    {
        int progress = -1;
        bool done = false;
        LuaMgr.Instance().Init(p => progress = p, () => done = true);
        Assert.True(done);
        Assert.Equal(100, progress);

        LuaMgr.instance.DoString(@"
            UnityUtil.PPWriteString('player', 'lua')
            UnityUtil.PPWriteString('shop', UnityUtil.PPReadString('player', '') .. ' 淘宝')
            local ok, err = pcall(UnityUtil.PPWriteString, {}, 'x')
            UnityUtil.PPWriteString('error', tostring(ok) .. ':' .. tostring(err))");
        Assert.Equal("lua", PlayerPrefs.GetString("player", null));
        Assert.Equal("lua 淘宝", PlayerPrefs.GetString("shop", null));
        string error = PlayerPrefs.GetString("error", null);
        Assert.StartsWith("false:", error);
        // A table key is rejected with a Lua error, and the caught message must be more than a few
        // characters long.
        Assert.True(error.Length > "false:".Length + 5, error);
    }
}
