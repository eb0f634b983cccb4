/*
 * Caches clocks once per frame. Update, called by TickerCenter before any tickers, records UTC
 * seconds since 1970, the delta, a millisecond stamp, a frame counter and Unity's time values.
 * Server time is tracked separately and is pushed in by SetServerTime from the Lua ticker. The
 * getters return the cached values, so all readers in one frame agree.
 */
using System;

namespace pure.ticker
{
    public static class SystemTime
    {
        public static readonly DateTime zero = new DateTime(1970, 1, 1, 0, 0, 0);
        private static double s_server_time;
        private static float s_server_delta;
        private static long s_server_stamp;

        private static float s_server_bias;

        public static bool applicationQuit;
        
        private static double get_system_time()
        {
            return (DateTime.UtcNow - zero).TotalSeconds;
        }

        /// <summary>
        /// Returns whole seconds, truncated, while FromStamp expects milliseconds. Example: 1.9
        /// seconds after zero stamps as 1, and FromStamp(1000) gives zero plus 1 second.
        /// </summary>
        public static long Stamp(this DateTime d)
        {
            return (long)(d - zero).TotalSeconds;
        }

        public static double GetServerTime()
        {
            return s_server_time;
        }

        public static float GetServerDelta()
        {
            return s_server_delta;
        }

        public static long GetServerStamp()
        {
            return s_server_stamp;
        }

        public static float GetServerBias()
        {
            return s_server_bias;
        }

        public static float unityTime { get; private set; }

        public static float unityUnScaleTime { get; private set; }
        public static float unityDeltaTime { get; private set; }
        public static float timeScale { get; private set; }

        /// <summary>
        /// Uses local DateTime.Now, unlike get_system_time, which uses UtcNow, so the two differ by
        /// the local UTC offset.
        /// </summary>
        public static long timeStamp => (long) (DateTime.Now - zero).TotalMilliseconds;

        public static DateTime FromStamp(long stamp)
        {
            return zero + new TimeSpan(stamp * TimeSpan.TicksPerMillisecond);
        }

        private static double s_time;
        private static float s_delta;
        private static long s_time_stamp;
        private static int s_frame;

        public static double GetTime()
        {
            return s_time;
        }


        public static long GetTimeStamp()
        {
            return s_time_stamp;
        }

        public static float GetDelta()
        {
            return s_delta;
        }

        public static int GetFrame()
        {
            return s_frame;
        }


        /// <summary>
        /// The delta is measured from the previous call, and because server time starts at 0 the
        /// first delta equals now. Example: now 100.25 gives stamp 100250.
        /// </summary>
        public static void SetServerTime(double now, float b)
        {
            s_server_bias = b;
            s_server_delta = (float) (now - s_server_time);
            s_server_time = now;
            s_server_stamp = (long) (now * 1000);

        }

        /// <summary>
        /// s_time starts at 0, so the first Update's delta is the full number of seconds since
        /// 1970.
        /// </summary>
        public static void Update()
        {
            s_frame += 1;

            var prev = s_time;
            s_time = get_system_time();
            s_delta = (float) (s_time - prev);
            s_time_stamp = (long) (s_time * 1000);


            unityTime = UnityEngine.Time.time;
            unityUnScaleTime = UnityEngine.Time.unscaledTime;
            unityDeltaTime = UnityEngine.Time.deltaTime;
            timeScale = UnityEngine.Time.timeScale;
            
        }
    }
}
