using System;
using System.IO;
using pure.ticker;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine")]
public class EngineCollection
{
}

static class Engine
{
    static bool s_started;

    public static string root { get; } = Path.Combine(Path.GetTempPath(), "pure-tests-" + Guid.NewGuid().ToString("N"));

    // Application paths on a temp folder and the game loop registered with TickerCenter, as the start does.
    public static void Start()
    {
        if (s_started) return;
        s_started = true;
        EngineLoop.Configure(root);
        // ThreadSystem caps the process thread pool at 2 threads; the test runner itself lives on pool
        // threads, so the cap is lifted again here or blocking HTTP on the workers starves.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(pure.utils.task.ThreadSystem).TypeHandle);
        System.Threading.ThreadPool.SetMaxThreads(64, 64);
        GameTicker.Start();
    }

    public static bool FramesUntil(Func<bool> done, int timeoutMs = 5000)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            if (sw.ElapsedMilliseconds > timeoutMs) return false;
            EngineLoop.Frame();
            System.Threading.Thread.Sleep(2);
        }
        return true;
    }
}
