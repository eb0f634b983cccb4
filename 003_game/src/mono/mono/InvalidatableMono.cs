/*
 * Base behaviour that batches redraw requests. Invalidate records which kinds of state changed and
 * schedules one deferred Draw, so several requests in a frame collapse into one; Draw reads the
 * flags with IsInvalidate, and they are cleared afterwards. DrawNow draws at once and cancels the
 * pending draw.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using pure.utils.debug;
using pure.utils.task;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class InvalidatableMono : MonoBehaviour
    {
        /// <summary>
        /// Non-null while a deferred draw is pending.
        /// </summary>
        private Coroutine _coroutine;
        /// <summary>
        /// True while Draw runs, to detect Invalidate or DrawNow calls from inside it.
        /// </summary>
        private bool _validateUpdating;
        /// <summary>
        /// Starts with every flag set, so the first Draw sees everything as invalid.
        /// </summary>
        private InvalidateCache _invalidCache = new InvalidateCache(~(InvalidateType) 0);

        protected abstract void Draw();

        protected void Invalidate()
        {
            this.Invalidate(~(InvalidateType) 0, true);
        }

        protected void Invalidate(bool callLater)
        {
            this.Invalidate(~(InvalidateType) 0, callLater);
        }

        protected internal void Invalidate(InvalidateType property)
        {
            this.Invalidate(property, true);
        }

        protected void Invalidate(InvalidateType property, bool callLater)
        {
            // Requests on an inactive or disabled component are dropped, not recorded.
            if (!this.isActiveAndEnabled)
                return;
            this._invalidCache.Add(property);
            // With callLater false the flag is only recorded, for a draw already scheduled or
            // running to see.
            if (!callLater)
                return;
            // A scheduling request made during Draw is refused, because the flags are cleared once
            // Draw ends.
            if (_validateUpdating)
            {
                GlobalLogger.Error(string.Format("{0}.Invalidate({1}) into dead loop", this, property));
                return;
            }

            if (null == this._coroutine)
                this._coroutine = this.StartCoroutine(this.do_draw());
        }

        protected bool IsInvalidate(InvalidateType property)
        {
            return this._invalidCache.Contains(property);
        }

        protected bool IsInvalidate(InvalidateType property, InvalidateType args)
        {
            return this._invalidCache.Contains(property, args);
        }

        private IEnumerator do_draw()
        {
            // Waits one frame so further invalidations in this frame join the same draw.
            yield return null;
            try
            {
                _validateUpdating = true;
                this.Draw();
            }
            catch (Exception ex)
            {
                GlobalLogger.Error(this.name + ":" + ex);
            }
            finally
            {
                // Flags are cleared even when Draw throws, so a failing draw is not repeated until
                // something is invalidated again.
                this._coroutine = null;
                _validateUpdating = false;
                this.Validate();
            }
        }

        protected void Validate()
        {
            this._invalidCache.Clear();
        }

        /// <summary>
        /// Deactivating the GameObject stops the pending draw, so it is started again here.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (null != this._coroutine)
                this._coroutine = this.StartCoroutine(this.do_draw());
        }

        public void DrawNow()
        {
            // Ignored while a draw is already running.
            if (_validateUpdating) return;
            try
            {
                _validateUpdating = true;
                if (isActiveAndEnabled)
                    Draw();
            }
            finally
            {
                _validateUpdating = false;
                // The pending deferred draw is cancelled, since this one has handled the flags.
                if (_coroutine != null)
                {
                    StopCoroutine(_coroutine);
                    _coroutine = null;
                }

                Validate();
            }
        }
    }
}
