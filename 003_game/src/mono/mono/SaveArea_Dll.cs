/*
 * Saves the game through BridgeCallLua.SaveRecord when the follow target enters the attached event
 * area. A save needs a start delay after enabling and a minimum interval since the last save, and
 * an optional cap limits the count, where a max of zero or below means no cap. Times use
 * Time.unscaledTime, so time scale changes do not affect them.
 */
using game.lua;
using game.mono.area;
using game.manager;
using game.physic;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class SaveArea_Dll : MonoBehaviour
    {
        public float interval = 60;
        public float toBegin = 30;
        public int max = -1;

        public EventAreaInvoke_Dll invoker;
        /// <summary>
        /// Negative infinity lets the first qualifying entry pass the interval check.
        /// </summary>
        private float _saveTime = float.NegativeInfinity;
        private float _begin;
        [System.NonSerialized]
        private int _count;
        protected void OnEnable()
        {
            if (!invoker)
            {
                invoker = GetComponent<EventAreaInvoke_Dll>();
            }
            if (invoker)
            {
                invoker.AddListener(on_entity_in_out);
            }
            // The start delay restarts on every enable, but the save count does not.
            _begin = Time.unscaledTime;
        }

        private void on_entity_in_out(IMovable en, bool enter)
        {
            if(en != SceneCenter.followTarget)
            {
                return;
            }
            if(!enter)
            {
                return;
            }
            var now = Time.unscaledTime;
            // With toBegin 30 and interval 60: an entry 20 s after enabling is ignored, one at 35
            // s saves, one at 80 s is ignored (45 s after the last save), and one at 96 s saves.
            if(now - _begin < toBegin)
            {
                return;
            }
            if(now - _saveTime < interval)
            {
                return;
            }
            if(max > 0 && _count >= max)
            {
                return;
            }
            _saveTime = now;
            BridgeCallLua.SaveRecord();
            _count++;
            if(max > 0 && _count >= max)
            {
                // Reaching the cap drops the listener; re-enabling adds it back, but the cap check
                // still blocks further saves.
                stop();
            }
        }

        private void stop()
        {
            if(invoker)
            {
                invoker.RemoveListener(on_entity_in_out);
            }
        }

        protected void OnDisable()
        {
            stop();
        }
    }
}
