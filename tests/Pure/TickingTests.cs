/*
 * Tests the frame-driven timing: EngineLoop.Frame driving the logic callback, main-thread tickers
 * and coroutines; TickerHeap rules for edits made during a tick and for interval ticks; the logic
 * clock at a low frame rate; pause and resume; TimeScalar stacking; coroutine lifetimes; worker
 * hand-back; and tweens. Tests that set shared GameTicker hooks or config reset them afterwards,
 * so later tests in the engine collection start without them.
 */
using System.Collections;
using System.Collections.Generic;
using pure.ticker;
using pure.utils.memory;
using pure.utils.task;
using pure.utils.tween;
using pure.utils.tween.extension;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class TickingTests
{
    class Probe : ITicker
    {
        /// <summary>
        /// Records the time passed to each tick, and onTick lets a test act from inside a tick.
        /// </summary>
        public readonly List<double> ticks = new List<double>();
        public System.Action<Probe> onTick;
        public void Tick(double now) { ticks.Add(now); onTick?.Invoke(this); }
    }

    [Fact]
    public void Frames_drive_game_loop_logic_scene_tickers_and_coroutines()
    {
        Engine.Start();
        int logic = 0;
        GameTicker.logicCallback = () => logic++;
        var probe = new Probe();
        GameTicker.mainThreadTicker.Add(probe);
        int steps = 0;
        // The first step runs at once and makes steps 1. Three later resumes raise it to 4 and end
        // the loop, so five frames leave it at 4.
        IEnumerator run() { while (++steps < 4) yield return null; }
        CoroutineTask.StartCoroutine(run());
        int frame = SystemTime.GetFrame();
        // The short sleep lets time advance between frames.
        for (int i = 0; i < 5; i++) { EngineLoop.Frame(); System.Threading.Thread.Sleep(5); }
        GameTicker.mainThreadTicker.Remove(probe);
        GameTicker.logicCallback = null;
        Assert.Equal(4, steps);
        Assert.Equal(5, probe.ticks.Count);
        Assert.True(logic >= 1);
        Assert.Equal(frame + 5, SystemTime.GetFrame());
        // The last tick got the current time, so the ticker is fed SystemTime's clock.
        Assert.Equal(SystemTime.GetTime(), probe.ticks[4]);
    }

    [Fact]
    public void TickerHeap_edit_during_tick_skips_removed_and_defers_added()
    {
        var heap = new TickerHeap();
        var a = new Probe();
        var b = new Probe();
        var c = new Probe();
        // While a ticks, b is removed and c added. b is not ticked in that pass, c waits for the
        // next one, and the heap holds a and c.
        a.onTick = p => { heap.Remove(b); heap.Add(c); };
        heap.Add(a);
        heap.Add(b);
        heap.Execute(1);
        Assert.Empty(b.ticks);
        Assert.Empty(c.ticks);
        Assert.Equal(2, heap.size);
        a.onTick = null;
        heap.Execute(2);
        Assert.Single(c.ticks);
    }

    [Fact]
    public void TickerHeap_interval_ticks_on_whole_intervals_with_aligned_time()
    {
        // With interval 0.1, Execute(1.0) gives no tick and 1.25 ticks once with time 1.2. 1.29
        // falls in that same interval, and 1.31 ticks at 1.3: two ticks, each on a whole multiple
        // of 0.1.
        var heap = new TickerHeap(0.1f);
        var p = new Probe();
        heap.Add(p);
        heap.Execute(1.0);
        heap.Execute(1.25);
        heap.Execute(1.29);
        heap.Execute(1.31);
        Assert.Equal(2, p.ticks.Count);
        Assert.Equal(1.2, p.ticks[0], 5);
        Assert.Equal(1.3, p.ticks[1], 5);
    }

    class Config : pure.database.ConfigureData_Dll
    {
    }

    [Fact]
    public void Logic_clock_below_30_fps_advances_in_whole_intervals()
    {
        Engine.Start();
        var cfg = ScriptableObject.CreateInstance<Config>();
        // A logic frame rate of 10 makes each logic interval 0.1 seconds.
        cfg.logicFrameRate = 10;
        GameTicker.config = cfg;
        int logic = 0;
        GameTicker.logicCallback = () => logic++;
        try
        {
            // Waiting for the first logic callback lines the clock up before t0 is taken.
            Engine.FramesUntil(() => logic > 0);
            var t0 = GameTicker.GetTime().time;
            logic = 0;
            System.Threading.Thread.Sleep(250);
            EngineLoop.Frame();
            // About 250 ms is slept, so one frame runs logic once yet moves the time on by whole
            // 0.1 steps, at least 2 of them.
            var steps = (GameTicker.GetTime().time - t0) / 0.1;
            Assert.Equal(1, logic);
            Assert.True(steps >= 2 - 1e-4);
            Assert.Equal(System.Math.Round(steps), steps, 3);
        }
        finally
        {
            // Runs even when an assert fails, so later tests get the default config and no
            // callback.
            GameTicker.config = null;
            GameTicker.logicCallback = null;
        }
    }

    [Fact]
    public void Pause_stops_logic_and_time_scale_until_resume()
    {
        Engine.Start();
        int logic = 0;
        GameTicker.logicCallback = () => logic++;
        GameTicker.Pause();
        // While paused, three frames run no logic and the time scale stays 0.
        for (int i = 0; i < 3; i++) EngineLoop.Frame();
        Assert.Equal(0, logic);
        Assert.Equal(0f, Time.timeScale);
        GameTicker.Resume();
        // After Resume, one frame runs logic once and the time scale is back to 1.
        EngineLoop.Frame();
        GameTicker.logicCallback = null;
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, logic);
    }

    [Fact]
    public void TimeScalar_lowest_unexpired_wins_and_expiry_restores()
    {
        var now = SystemTime.GetTime();
        // The lowest scalar not yet due wins: 0.2 until now + 50, then 0.5 until now + 100, then 1
        // once both have expired.
        TimeScalar.Add(new TimeScalar { scalar = 0.5f, duetime = now + 100 });
        TimeScalar.Add(new TimeScalar { scalar = 0.2f, duetime = now + 50 });
        Assert.Equal(0.2f, Time.timeScale);
        TimeScalar.Update(now + 60);
        Assert.Equal(0.5f, Time.timeScale);
        TimeScalar.Update(now + 200);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Coroutine_first_step_is_immediate_and_tasks_lapse_with_owner_or_life()
    {
        int a = 0, b = 0;
        IEnumerator count(System.Action step) { while (true) { step(); yield return null; } }
        IEnumerator once() { yield break; }
        // An enumerator that ends on its first step gives null instead of a task.
        Assert.Null(CoroutineTask.StartCoroutine(once()));
        var owner = new GameObject("owner");
        // The first step runs inside StartCoroutine, so a is already 1 before any Update.
        CoroutineTask.StartCoroutine(owner, count(() => a++));
        CoroutineTask.StartCoroutine(count(() => b++), LifeMode.SceneLife);
        Assert.Equal(1, a);
        // This Update makes a and b 2. Then the owner is destroyed and the SceneLife tasks are
        // stopped, so the next two Updates leave both at 2.
        CoroutineTask.Update();
        Object.DestroyImmediate(owner);
        CoroutineTask.StopCoroutine(LifeMode.SceneLife);
        CoroutineTask.Update();
        CoroutineTask.Update();
        Assert.Equal(2, a);
        Assert.Equal(2, b);
    }

    [Fact]
    public void Worker_thread_runs_off_main_and_hands_back_on_frame()
    {
        Engine.Start();
        bool offMain = true, backOnMain = false;
        ThreadSystem.Run(() =>
        {
            offMain = !ThreadSystem.isMainThread;
            // The hand-back is queued and runs on the main thread only when a frame processes it.
            CoroutineTask.BackMainThread(() => backOnMain = ThreadSystem.isMainThread);
        });
        Assert.True(Engine.FramesUntil(() => backOnMain));
        Assert.True(offMain);
    }

    [Fact]
    public void Tween_plays_to_end_value_on_frames_and_completes()
    {
        Engine.Start();
        float last = -1;
        bool done = false;
        // The tween runs from 0 to 10 over 0.05 seconds, and the last value it sent must be
        // exactly 10.
        TweenLite<float>.Obtain().SetStartValue(0).SetEndValue(10).OnExecute(v => last = v)
            .SetDuration(0.05f).OnComplete(t => done = true).Play();
        Assert.True(Engine.FramesUntil(() => done));
        Assert.Equal(10f, last);
    }

    // Engine coroutines run a yielded enumerator to its end before resuming the caller.
    class Host : MonoBehaviour { }

    [Fact]
    public void Coroutine_waiting_for_a_tween_resumes_only_after_it_completed()
    {
        Engine.Start();
        bool done = false, resumed = false, doneAtResume = false;
        var tween = TweenLite<float>.Obtain().SetEndValue(10).SetDuration(0.05f).OnComplete(t => done = true).Play();
        // doneAtResume shows whether OnComplete had already run when the waiting coroutine
        // resumed.
        IEnumerator wait() { yield return tween.WaitForCompletion(); resumed = true; doneAtResume = done; }
        var host = new GameObject("waiter").AddComponent<Host>();
        host.StartCoroutine(wait());
        var ended = Engine.FramesUntil(() => resumed);
        Object.DestroyImmediate(host.gameObject);
        Assert.True(ended);
        Assert.True(doneAtResume);
    }

    [Fact]
    public void Ui_shake_jitters_the_element_from_the_next_frames_and_ends_at_its_start()
    {
        Engine.Start();
        var rect = new GameObject("shaken", typeof(RectTransform)).GetComponent<RectTransform>();
        var start = new Vector2(10, 20);
        rect.anchoredPosition = start;
        var offsets = new List<Vector2>();
        bool done = false;
        rect.ShakePosition().OnComplete(t => done = true).Play();
        // FramesUntil checks done before every frame, so offsets[0] is taken before any frame and
        // offsets[2] after two frames.
        var ended = Engine.FramesUntil(() => { offsets.Add(rect.anchoredPosition - start); return done; }, 3000);
        Object.DestroyImmediate(rect.gameObject);
        Assert.True(ended);
        Assert.NotEqual(Vector2.zero, offsets[2]);
        // Jitter: the offset turns round from frame to frame, not one direction fading.
        Assert.Contains(offsets, o => Vector2.Dot(o, offsets[2]) < 0);
        // When the shake completes, the element is back at its start, with zero offset.
        Assert.Equal(Vector2.zero, offsets[^1]);
    }

    [Fact]
    public void Path_tween_of_one_waypoint_keeps_the_element_on_that_point()
    {
        Engine.Start();
        var rect = new GameObject("path", typeof(RectTransform)).GetComponent<RectTransform>();
        bool done = false;
        // With a single waypoint, the element stays on (30,40) and ends the tween there.
        rect.TweenPath(new[] { new Vector3(30, 40, 0) }).SetDuration(0.05f).OnComplete(t => done = true).Play();
        var ended = Engine.FramesUntil(() => done);
        var at = rect.anchoredPosition;
        Object.DestroyImmediate(rect.gameObject);
        Assert.True(ended);
        Assert.Equal(new Vector2(30, 40), at);
    }
}
