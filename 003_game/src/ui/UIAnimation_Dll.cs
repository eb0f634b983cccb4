/*
 * Plays legacy Animation clips on UI elements for modes such as Show and Hide, configured per mode
 * in units. Play first runs this object's own clip for the mode when SelfAnim is set, then, with
 * DetectChild set, waits until every listed child is idle, and finally stops any clip still held.
 * _mode holds the mode while this object's own clip and duration are running. A parent's
 * process_child reads it to see whether this object is still busy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pure.ui;
using pure.refactor;
using pure.utils.animation;

namespace game.ui
{
    [Serializable]
    public class UIAnimUnit
    {
        public UIAnimation_Dll.Mode     mode    ;
        public AnimationClip            clip    ;
        /// <summary>
        /// Minimum time in unscaled seconds that the mode occupies, counted from when the clip
        /// starts; a longer clip makes the step wait for the clip instead.
        /// </summary>
        public float                    duration = 0.5f;
    }
    
    abstract public class UIAnimation_Dll : MonoBehaviour
    {
        [Flags]
        public enum Type
        {
            DetectChild = 1,
            SelfAnim    = 1 << 1,
        }

        public enum Mode
        {
            Show            ,
            Hide            ,
            Pause           ,
            Resume          ,
            EnterScreen     ,
            ExistScreen     ,
            Nothing         ,
        }

        [EnumFlag]
        public Type             type    = Type.SelfAnim;
        /// <summary>
        /// Not serialized; Mode.Nothing means idle.
        /// </summary>
        [NonSerialized] private Mode _mode   = Mode.Nothing;
 
        [UnityEngine.SerializeField] public UIAnimUnit[]     units   = new UIAnimUnit[0];
        [UnityEngine.SerializeField] private UnityEngine.Animation         _animation;
        [UnityEngine.SerializeField] private UIAnimation_Dll[]             _children;
        public bool Contains(Mode mode)
        {
            for (int i = 0; i < units.Length; i++) {
                if (units[i].mode == mode) {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator Play(Mode mode)
        {
            _mode = Mode.Nothing;
            for (var iter = process_self(mode); iter.MoveNext();) {
                yield return null;
            }
            for (var iter = process_child();    iter.MoveNext();) {
                yield return null;
            }
            _mode = Mode.Nothing;
            stop_animation         ();
        }

        private IEnumerator process_self(Mode mode)
        {
            if ((type & Type.SelfAnim) == 0) {
                yield break;
            }
            
            if (!_animation) {
                yield break;
            }

            UIAnimUnit unit;
            if (!tryget_unit(mode, out unit)) {
                yield break;
            }
            
            float endTime = Time.unscaledTime + unit.duration;
            _mode = mode;

            // The clip is forced to legacy with clamped wrapping before it plays. It is then
            // snapped to its last frame and sampled so the final pose stays applied, and the clip
            // reference is cleared a frame later.
            if (unit.clip) {
                unit.clip.legacy     = true            ;
                unit.clip.wrapMode   = WrapMode.Clamp  ;
                for (var iter = _animation.PlayProcess(unit.clip, PlayMode.StopAll); iter.MoveNext();) {
                    yield return null;
                }
                _animation.SetNotmalizeTime(1);
                _animation.Sample          (  );
                yield return null;
                _animation.clip = null;
            }
            // Waits out the rest of duration on unscaled time, so a time scale of zero does not
            // stall it.
            while (Time.unscaledTime <= endTime) {
                yield return null;
            }
        }

        private IEnumerator process_child()
        {
            if ((type & Type.DetectChild) == 0) {
                yield break;
            }
            
            if (_children == null) {
                yield break;
            }

            for (int i = 0; i < _children.Length; ++i) {
                UIAnimation_Dll component = _children[i];
                // This object is skipped because its own _mode stays set until Play finishes, so
                // waiting on it would never end.
                if (component == this) {
                    continue;
                }

                // Children are waited for one after another, each until it reports Mode.Nothing.
                while (component._mode != Mode.Nothing) {
                    yield return null;
                }
            }
        }
        
        private bool tryget_unit(Mode mode, out UIAnimUnit unit)
        {
            for (int i = 0; i < units.Length; i++) {
                if (units[i].mode == mode) {
                    unit = units[i];
                    return true;
                }
            }

            unit = null;
            return false;
        }
        
        private void stop_animation()
        {
            _mode = Mode.Nothing;
            if (_animation && _animation.clip) {
                _animation.Stop();
                _animation.clip = null;
            }
        }

        /// <summary>
        /// Disabling stops any held clip and marks the object idle, so a parent waiting on it moves
        /// on.
        /// </summary>
        protected void OnDisable()
        {
            stop_animation();
        }
    }
}
