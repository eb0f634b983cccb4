/*
 * Label that shows a pooled prefab instance. When no decorator is attached, it fills the prefab's
 * text component with the given text and color. An empty text falls back to the entity's name from
 * Lua. The constructor adds a decorator from the prefab's ILabelDecoSource when the prefab has
 * one.
 */
using game.lua;
using game.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.UI;

namespace game.ai.entity
{
    public class SimpleLabel:LabelBase
    {
        private GameObject _prefab;
        private string _text;
        private Color _color;

        public SimpleLabel(GameObject prefab) :this(prefab,null,Color.white)
        {
            
        }

        public SimpleLabel(GameObject prefab,string text,Color color)
        {
            _prefab = prefab;
            _text = text;
            _color = color;
            // The prefab must not be null here, since GetComponent is called on it directly.
            var src = _prefab.GetComponent<ILabelDecoSource>();
            if (null != src)
            {
                Add(src.GetDeco());
            }
        }

        protected override void OnDraw()
        {
            if (IsInvalidate(pure.utils.task.InvalidateType.Style))
                draw_style();
        }

        private void draw_style()
        {
            if (transform)
            {
                GameObjectPool.Back(transform.gameObject);
                // The transform is cleared so a missing prefab leaves no pooled object referenced.
                transform = null;
            }
            if (!_prefab) return;
            GameObject inst = GameObjectPool.Get(_prefab, LifeMode.SceneLife);
            transform   = inst.GetComponent<RectTransform>();
            inst.name = "label_" + entity.name;

            // When a decorator is attached, the text is not filled here, and the decorator is left
            // to handle the instance.
            if (CountDeco() > 0)//外带了装饰器，应该由装饰器去用开销创建inst
            {
                return;
            }
            var ptext =  inst.GetComponentInChildren<PText_Dll>();
            if (ptext)
            {
                if (string.IsNullOrEmpty(_text))
                {
                    // The name is fetched only when no text was given, and it is stored in _text,
                    // so later redraws reuse it without asking Lua again.
                    _text = BridgeCallLua.GetSceneObjectData<string>(entity.id, "name");;
                }
                ptext.text = _text;
                ptext.color = _color;

            }
        }

        protected override void OnEnter()
        {
            
        }

        protected override void OnUpdate(double now)
        {
            
        }

        protected override void OnExit()
        {
        }
    }
}
