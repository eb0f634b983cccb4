/*
 * Shows one pooled log prefab: it loads the prefab asynchronously, places an instance over a
 * reference target and fills it with content, then plays its animation or waits five seconds
 * before returning it to the pool. Start only creates the coroutine, and the owner then drives it
 * through MoveNext until that returns false. Stop can cut it short at any yield and returns the
 * instance at once. SameTo lets the owner spot a duplicate entry by prefab and content.
 */
using System.Collections;
using UnityEngine;

using pure.assetdb;
using pure.utils.memory;
using pure.utils.animation;

namespace game.ui
{
    public class Log_Word : LogUnit
    {
        public string prefab;
        public object reference;
        public object content;

        /// <summary>
        /// Checked at every yield of show_log, so after Stop the coroutine ends on its next step
        /// instead of creating or keeping an instance.
        /// </summary>
        bool _stoped;
        GameObject _go;
        IEnumerator _process;

        internal override void Start()
        {
            _process = show_log();
        }

        internal override void Stop()
        {
            if (_go)
            {
                GameObjectPool.Back(_go);
                _go = null;
            }
            _stoped = true;
        }

        internal override bool SameTo(LogUnit rhs)
        {
            var r = rhs as Log_Word;
            if (r is null) return false;
            // content is compared with object.Equals, so equal values held in distinct instances
            // count as the same.
            return r.prefab == prefab && object.Equals(r.content, content);
        }

        internal override bool MoveNext()
        {
            // Returns false before Start, and also once show_log finishes and clears _process.
            return _process != null && _process.MoveNext();
        }

        IEnumerator show_log()
        {
            var loader = new PrefabLoader();
            var it = loader.Load(prefab);
            while (it.MoveNext())
            {
                if (_stoped)
                    yield break;
                yield return null;
            }
            // If loading produced no prefab, the entry ends without showing anything.
            if (!loader.prefab) yield break;
            _go = GameObjectPool.Get(loader.prefab);
            _go.transform.SetParent(pool.transform, false);
            var rect = _go.GetComponent<RectTransform>();
            GameObjectUtils.SetActive(_go, true);
            var decorator = _go.GetComponent<ILogDecorator>();
            if (decorator != null)
            {
                decorator.Draw(_go, content);
            }
            else
            {
                var text = _go.GetComponentInChildren<TextBase>();
                if (text)
                    text.text = content.ToString();
            }
            update_position(rect);
            var anim = _go.GetComponentInChildren<Animation>();
            // Without an Animation component, the entry stays visible for five seconds of unscaled
            // time.
            it = anim ? anim.PlayProcess() : wait_process(5f);
            while (it.MoveNext())
            {
                if (_stoped)
                    yield break;
                yield return null;
            }
            GameObjectPool.Back(_go);
            _go = null;
            _stoped = true;
            _process = null;
        }

        static IEnumerator wait_process(float duration)
        {
            var start = Time.unscaledTime;
            while (true)
            {
                var now = Time.unscaledTime;
                // Uses unscaled time so pausing or changing timeScale does not stretch the wait.
                // The comparison is strict: started at 10.0, it ends on the first frame where now
                // exceeds 15.0.
                if (now - start > duration) break;
                yield return null;
            }
        }

        void update_position(RectTransform target)
        {
            var rect = object_to_rect(reference);
            if (rect)
            {
                var verts = pure.utils.mathTools.VectorMath.verts;
                rect.GetWorldCorners(verts);
                var center = Vector3.zero;
                // Averages the four world corners filled in by GetWorldCorners to get the rect's
                // center, so the log sits over the middle of the reference.
                for (int i = 0; i < verts.Length; i++)
                    center += verts[i];
                center /= 4f;
                target.position = center;
                return;
            }
            // A Vector2 reference is used directly as an anchored position. Any other or missing
            // reference puts the entry at the anchor.
            if (reference is Vector2)
            {
                target.anchoredPosition = (Vector2)reference;
                return;
            }
            target.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Unwraps SelectableItemBase objects through GetTransform and tests the result again.
        /// ReferenceEquals skips Unity's destroyed-object check here, so update_position's truth
        /// test on the result is what filters out destroyed targets.
        /// </summary>
        static RectTransform object_to_rect(object obj)
        {
            while (true)
            {
                var tar = obj as RectTransform;
                if (!ReferenceEquals(tar, null)) return tar;
                var go = obj as GameObject;
                if (!ReferenceEquals(go, null)) return go.GetComponent<RectTransform>();
                var component = obj as Component;
                if (!ReferenceEquals(component, null)) return component.GetComponent<RectTransform>();
                var item = obj as SelectableItemBase;
                // Reached for null or any unrecognised type, which ends the loop with no rect.
                if (item == null) break;
                obj = item.GetTransform();
            }
            return null;
        }
    }
}
