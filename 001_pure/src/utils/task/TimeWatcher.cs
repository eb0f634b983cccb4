/*
 * Times a block used in a using statement: the constructor logs the name with the current UTC
 * ticks and starts a stopwatch, and Dispose logs the end ticks and the elapsed milliseconds
 * through LogError.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace pure.utils.task
{
    /// <summary>
    /// 耗时统计
    /// </summary>
    public class TimeWatcher : IDisposable
    {
        readonly string _name;
        private Stopwatch _watcher;
        
        public TimeWatcher(string name)
        {
            Debug.LogError($"{name} start:{DateTime.UtcNow.Ticks}");
            this._name = name;
            this._watcher = new Stopwatch();
            this._watcher.Start();
        }

        public void Dispose()
        {
            this._watcher.Stop();
            Debug.LogError($"{this._name} end : {DateTime.UtcNow.Ticks} ,cost:{this._watcher.ElapsedMilliseconds}");
        }
    }
}
