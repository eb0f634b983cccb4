using System;
using pure.utils.debug;
using pure.utils.task;
using UnityEngine;
using UnityEngine.EventSystems;

namespace pure.ui
{
    /// <summary>
    /// Base of composite widgets: Invalidate collects flags and queues one Draw on the UIRebuilder
    /// pass; DrawStyle rebuilds the children from prefab.
    /// </summary>
    public abstract class UICore : UIBehaviour, IUIElement, IUIRebuildElement
    {
        [SerializeField] private GameObject _prefab;
        [NonSerialized] private InvalidateCache _invalid = new InvalidateCache(InvalidateType.All);
        [NonSerialized] private bool _drawing;

        public GameObject prefab
        {
            get => _prefab;
            set => _prefab = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_invalid.Empty())
                UIRebuilder.MarkDirtyForRebuild(this);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            OnDimensionChange();
        }

        protected virtual void OnDimensionChange()
        {
        }

        /// <summary>
        /// With callLater false the flag is only recorded, for the draw already running to see.
        /// </summary>
        public void Invalidate(InvalidateType type = InvalidateType.All, bool callLater = true)
        {
            _invalid.Add(type);
            if (callLater && !_drawing)
                UIRebuilder.MarkDirtyForRebuild(this);
        }

        protected bool IsInvalidate(InvalidateType type)
        {
            return _invalid.Contains(type);
        }

        void IUIRebuildElement.OnRebuild()
        {
            if (this && isActiveAndEnabled && !_invalid.Empty())
                DrawNow();
        }

        /// <summary>
        /// Draws at once and clears the flags, even when Draw throws.
        /// </summary>
        public void DrawNow()
        {
            if (_drawing) return;
            try
            {
                _drawing = true;
                Draw();
            }
            catch (Exception ex)
            {
                GlobalLogger.Error(name + ":" + ex);
            }
            finally
            {
                _drawing = false;
                _invalid.Clear();
            }
        }

        protected virtual void Draw()
        {
        }

        /// <summary>
        /// Removes the old children and puts a fresh copy of prefab under this widget.
        /// </summary>
        protected virtual void DrawStyle()
        {
            ClearChildren();
            if (_prefab)
                UIUtiltiy.Instantiate(_prefab, rectTransform, false);
        }

        protected virtual void ClearChildren()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
                DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }
}
