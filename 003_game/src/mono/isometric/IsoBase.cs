/*
 * Base for isometric parts that redraw on demand. SetDirty schedules one Draw for the next frame,
 * while DrawNow draws at once and cancels any pending draw. Exceptions from Draw are logged, not
 * rethrown.
 */
using System.Collections;
using game.mono.mono;
using pure.utils.debug;
using UnityEngine;

namespace game.mono.isometric
{
    public abstract class IsoBase : MonoBehaviour
    {
        private Coroutine _delay;

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
            // Stopping coroutines cancels a pending draw, and clearing _delay lets the next
            // SetDirty after re-enable schedule a new one.
            StopAllCoroutines();
            _delay = null;
        }

        protected virtual void OnDestroy()
        {
        }

        protected void SetDirty()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Further SetDirty calls before the next frame reuse the pending coroutine, so several
            // changes produce one Draw. Inactive objects are skipped because Unity cannot start
            // coroutines on them.
            if (_delay == null)
            {
                _delay = StartCoroutine(internal_draw());
            }
        }

        IEnumerator internal_draw()
        {
            yield return null;
            try
            {
                Draw();
            }
            catch (System.Exception ex)
            {
                GlobalLogger.Error(ex);
            }
            finally
            {
                _delay = null;
            }
        }

        public void DrawNow()
        {
            if (_delay != null)
            {
                StopCoroutine(_delay);
            }

            _delay = null;

            try
            {
                Draw();
            }
            catch (System.Exception ex)
            {
                GlobalLogger.Error(ex);
            }
            finally
            {
                _delay = null;
            }
        }

        protected virtual void Draw()
        {
        }
    }
}
