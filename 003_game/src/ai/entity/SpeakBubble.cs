/*
 * Timed speech bubble label. OnEnter sets a due time of the current system time plus duration and
 * plays the audio if one is given. OnDraw, on a style invalidation, starts a coroutine that loads
 * the prefab, takes a pooled instance, swaps in its decorator and fills its text. OnUpdate
 * advances that coroutine one step per call and detaches the bubble once the due time passes.
 * Setting finished stops rendering.
 */
using System.Collections;
using pure.assetdb;
using pure.ticker;
using pure.utils.memory;
using UnityEngine;
using pure.utils.debug;
using game.ui;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace game.ai.entity
{
    public sealed class SpeakBubble:LabelBase
    {
        public bool finished { get; private set; }
        public string content = string.Empty;
        public Color color = Color.white;
        public float duration;
        public string prefab;
        public int fontSize;
        public string audio;
        public string audioSource;
        private double _dueTime;
        private IEnumerator _loading;

        protected override void OnDraw()
        {
            if (IsInvalidate(pure.utils.task.InvalidateType.Style))
            {
                // Starting a new coroutine replaces any load still in progress, and the old one is
                // never advanced again.
                _loading = draw_style();
            }
        }

        private IEnumerator draw_style()
        {
            
            if (transform)
            {
                GameObjectPool.Back(transform.gameObject);
                transform = null;
            }
            var reader = AssetUtils.Read<GameObject>(prefab, AssetLife.RemoveImmediatorly);

            while (!reader.isDone) yield return null;

            GameObject inst = reader.asset;
            if (!inst)
            {
                GlobalLogger.Error($"SpeakBubble: {prefab} lost");
                yield break;
            }
            inst = GameObjectPool.Get(inst, LifeMode.SceneLife);
            // Existing decorators are cleared first, so a redraw does not stack decorators from
            // earlier prefabs.
            ClearDeco();
            var deco = inst.GetComponent<ILabelDecoSource>();
            if (null != deco)
                Add(deco.GetDeco());


            // The transform is assigned before the text check, so a prefab without text still
            // shows.
            transform = inst.transform as RectTransform;
            var text = inst.GetComponentInChildren<PText_Dll>();
            if (!text)
            {
                GlobalLogger.Error($"SpeakBubble:no Text Component Found in {@inst}");
                yield break;
            }
            
            text.color = color;
            text.fontSize = fontSize;
            text.text = content;
        }

        protected override void OnEnter()
        {
            // For example, a duration of 3 entered at time 100 gives a due time of 103.
            _dueTime = SystemTime.GetTime() + duration;
            if (!string.IsNullOrEmpty(audio))
            {
                new PlaySoundJob().Call(entity,audioSource,audio);
            }
        }

        protected override void OnUpdate(double now)
        {
            // Expiry is checked before the load step, so an expired bubble detaches itself without
            // finishing a pending load.
            if (now >= _dueTime)
            {
                finished = true;
                entity.Detach(this);
                return;
            }
            if (null != _loading)
            {
                if (!_loading.MoveNext())
                    _loading = null;
                
            }
        }

        protected override void OnExit()
        {

        }

        public override int priority
        {
            // A fixed priority of -1 for every speech bubble.
            get { return -1; }
        }

        public override int layer
        {
            // Every speech bubble uses layer 1.
            get { return 1; }
        }

        protected override bool shouldRender
        {
            // Once finished, the bubble stops rendering even before the detach has taken effect.
            get { return !finished && base.shouldRender; }
        }
    }
}
