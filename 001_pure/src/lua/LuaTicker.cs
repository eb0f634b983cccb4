/*
 * Bridges each update frame into the Lua GameTicker module. Start binds updateNow. Each Tick calls
 * updateNow with SystemTime.GetTime, reads time and bias back into SystemTime.SetServerTime, and
 * ticks the env at most once every 30 unscaled seconds. LuaTickerPause pauses the manager's
 * current ticker for the lifetime of a using block.
 */
using pure.ticker;
using UnityEngine;
using XLua;

namespace pure.lua
{
    internal class LuaTicker : ITicker
    {
        private LuaFunction _updator;
        private LuaEnv _env;
        private float _prev;
        private bool _pause;
        private LuaTable _tb;

        /// <summary>
        /// Called from the LuaManager.ticker setter. It throws if the GameTicker module or its
        /// updateNow function is missing.
        /// </summary>
        internal void Start()
        {
            _env = LuaManager.luaState;
            if (!LuaManager.TryGet("GameTicker", out var t))
            {
                throw new System.Exception("GameTicker lost");
            }
            _tb = t;
            if(!t.TryGet("updateNow", out _updator))
            {
                throw new System.Exception("GameTicker.updateNow is not function");
            }
        }

        public void Pause()
        {
            _pause = true;
        }

        public void Resume()
        {
            _pause = false;
        }
        
        /// <summary>
        /// updateNow runs first, so the time and bias read back afterwards already reflect this
        /// frame.
        /// </summary>
        public void Tick(double now)
        {
            if (_pause) return;
            _updator.Action(SystemTime.GetTime());
            var t = _tb.Get<double>("time");
            var b = _tb.Get<float>("bias");
            SystemTime.SetServerTime(t, b);
            tick_env();

        }

        /// <summary>
        /// _prev starts at 0, so the first env tick happens once unscaledTime passes 30, and later
        /// ones more than 30 seconds after the previous one.
        /// </summary>
        private void tick_env()
        {
            var now = Time.unscaledTime;
            if (now > _prev + 30)
            {
                _env.Tick();
                _prev = now;
            }
        }

        /// <summary>
        /// Only the cached updateNow function is disposed; the table reference is just dropped.
        /// </summary>
        public void Dispose()
        {
            _updator?.Dispose();
            _updator = null;
            _tb = null;
        }
    }

    /// <summary>
    /// Captures the ticker current at construction. Dispose resumes that same instance even if
    /// LuaManager has replaced it since, and does so only once.
    /// </summary>
    public class LuaTickerPause : System.IDisposable
    {
        private LuaTicker _ticker;
        public LuaTickerPause()
        {
            _ticker = LuaManager.ticker;
            if(_ticker == null)
            {
                pure.utils.debug.GlobalLogger.Error("fuck ticker is nil");
                return;
            }
            _ticker.Pause();
        }
        public void Dispose()
        {
            if(_ticker != null)
            {
                _ticker.Resume();
                _ticker = null;
            }
        }
    }

}
