/*
 * Static game clock. Start registers it with TickerCenter for Update and LateUpdate. Each Update
 * runs sceneTicker, mainThreadTicker and mainThreadSceneLife in that order, then advances logic
 * time and invokes logicCallback, then runs CoroutineTask, postCallback, the FPS sample and
 * GlobalLogger.Release. The nested LaterTicker forwards LateUpdate to lateCallback. config
 * supplies the logic frame rate and movement limits, with fixed defaults while it is unset.
 */
using pure.database;
using pure.stateMachine.core;
using pure.utils;
using pure.utils.debug;
using pure.utils.task;
using UnityEngine;

namespace pure.ticker
{
    public class GameTicker : ITicker
    {

        /// <summary>
        /// One shared System.Random instance for callers that need non-Unity random numbers.
        /// </summary>
        public static readonly System.Random systemRandom = new System.Random();
        
        private static readonly GameTicker s_ticker = new GameTicker();
        private static readonly LaterTicker s_later = new LaterTicker();


        public static readonly TickerHeap mainThreadTicker = new TickerHeap { name="mainThreadTicker" };
        public static readonly TickerHeap mainThreadSceneLife = new TickerHeap() { name="mainThreadSceneLife" };
        public static readonly EntityTicker sceneTicker = new EntityTicker(){ name="sceneTicker" };

        public static System.Action logicCallback;

        public static System.Action postCallback;

        public static System.Action lateCallback;

        public static Camera mainCamera;
        
        /// <summary>
        /// Incremented once per logic step, so when the logic rate is below 30 it can lag behind
        /// rendered frames.
        /// </summary>
        public static long frameCount
        {
            get;
            private set;
        }
        
        public static bool playing { get; private set; }

        private static FpsCalculate m_fps = new FpsCalculate();
        public static float averageFps { get; private set; }

        public static ConfigureData_Dll config { get; set; }


        /// <summary>
        /// Each value falls back to a fixed default while config is unset or tests false.
        /// </summary>
        public static float moveSmooth => !config ? 0.06f : config.moveSmooth;
        public static float moveMaxSpeed => !config ? 300f : config.maxSpeed;
        public static float bulletSmooth => !config ? 0.06f : config.bulletSmooth;
        public static float bulletMaxSpeed => !config ? 300f : config.bulletMaxSpeed;


        /// <summary>
        /// 启动游戏。
        /// </summary>
        public static void Start()
        {
            // Repeated calls do nothing, so the tickers are never registered twice.
            if (playing) return;
            TickerCenter.Add(s_ticker);
            TickerCenter.LaterTick(s_later);
            playing = true;
        }

        /// <summary>
        /// 0.05 seconds, or 20 Hz, until config supplies logicFrameRate; for example, 10 gives 0.1.
        /// </summary>
        private static float s_interval = 0.05f;
        /// <summary>
        /// -1 marks logic time as not yet seeded; the first tick_logic sets it to the current time.
        /// </summary>
        private static double s_logic_time = -1;

        private static void internal_tick(double time)
        {

            if (config)
            {
                s_interval = 1f / config.logicFrameRate;
            }
            
            sceneTicker.Execute(time);
            mainThreadTicker.Execute(time);
            mainThreadSceneLife.Execute(time);
            tick_logic(time);
            CoroutineTask.Update();
            postCallback?.Invoke();

            averageFps = m_fps.MoveNext();
            GlobalLogger.Release();
        }


        /// <summary>
        /// Defaults to 100 while config is unset.
        /// </summary>
        public static int frameRate => config ? config.logicFrameRate : 100;

        public static TimeVo GetTime()
        {
            return new TimeVo
            {
                time = s_logic_time,
                frame = frameCount
            };
        }

        public static bool paused { get; private set; }

        /// <summary>
        /// Sets Unity's time scale to 0 and stops tick_logic, but the ticker heaps still execute
        /// every Update.
        /// </summary>
        public static void Pause()
        {
            if (paused) return;
            Time.timeScale = 0;
            paused = true;
        }

        public static void Resume()
        {
            if (!paused) return;
            Time.timeScale = 1f;
            paused = false;
        }

        /// <summary>
        /// 0.05 while paused, otherwise 1; this is independent of Time.timeScale.
        /// </summary>
        public static float timeScale => paused ? 0.05f : 1;

        private static void tick_logic(double time)
        {
            if(paused) //如果暂停了							
                return;

            if(s_logic_time < 0)
            {
                s_logic_time = time;
            }
            // Below 30 Hz the logic clock steps in whole intervals. Example: interval 0.05, logic
            // time 10.0, time 10.12 gives tick 2, so logic time becomes 10.10 and 0.02 carries
            // over. Zero ticks means no frame and no callback. At 30 Hz or more, logic time
            // follows the given time each Update.
            if (config && config.logicFrameRate < 30)
            {
                var tick = (int)((time - s_logic_time) / (s_interval));
                if (tick <= 0) return;
                s_logic_time += s_interval * tick;
            }
            else
            {
                if (paused)
                {
                    var mtime = time - s_logic_time;
                    mtime *= Time.timeScale;
                    s_logic_time += mtime;
                }
                else
                {
                    s_logic_time = time;
                }
            }

            frameCount++;
            logicCallback?.Invoke();
        }

        void ITicker.Tick(double now)
        {
            internal_tick(now);
        }


        public static void ClearJobs()
        {
        }

        private static void internal_late_tick()
        {
            lateCallback?.Invoke();
        }

        /// <summary>
        /// Registered in TickerCenter's late heap by Start, so it runs from LateUpdate.
        /// </summary>
        private class LaterTicker : ITicker
        {
            void ITicker.Tick(double now)
            {
                internal_late_tick();
            }
        }
    }
}
