using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world: the engine stand-in is one global world.</summary>
public abstract class WorldTest
{
    protected WorldTest()
    {
        // The test thread waits in RunUntil; socket and HTTP callbacks need threads of their own.
        System.Threading.ThreadPool.SetMinThreads(8, 8);
        Engine.Reset();
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    protected static void Until(System.Func<bool> done, float seconds = 10)
    {
        Assert.True(Engine.RunUntil(done, seconds), "timed out");
    }
}
