/*
 * Keeps one map icon per scene object known to MapManager and positions the icons on the map each
 * tick. On enable it adds icons for every current entity and subscribes to MapManager's add,
 * remove and clear notifications. On disable it unsubscribes and exits every icon. An icon comes
 * from the entity's own mapGenerator, or failing that from the first defined symbol whose type
 * flags overlap the entity type. Each tick converts world positions to map coordinates through
 * MapControl_Dll. When camFollow is set, icons are held inside the round or rectangular view edge,
 * so distant entities stay pinned at the border.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

using game.manager;
using game.cam;
using game.ai.entity;
using game.physic;
using pure.ui;
using pure.ticker;
using pure.utils.mathTools;

namespace game.ui
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class MapContainer_Dll : UIBehaviour, IMapControl, ITicker
    {
        [SerializeField] private MapSymbol[] _defineSymbols = new MapSymbol[0];
        /// <summary>
        /// Keyed by entity; add_item ignores duplicates, so an entity has at most one icon.
        /// </summary>
        Dictionary<ISceneObject, IMapIcon> _renderers = new Dictionary<ISceneObject, IMapIcon>();
        public bool camFollow = true;
        [SerializeField] MapControl_Dll _control;
        RectTransform _rectTransform;
        [SerializeField] RectTransform _container;
        Vector2 _offset;
        float _camRotate;

        public RectTransform container { get { return _container; } }
        public MapSize sizeType { get { return _control ? _control.sizeType : MapSize.Unknown; } }
        protected ImageShape shape { get { return _control ? _control.shape : ImageShape.Round; } }
        public RectTransform rectTransform { get { return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>()); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_control)
                _control = GetComponentInParent<MapControl_Dll>();
            foreach (var en in MapManager.entityList)
                add_item(en);
            MapManager.AddListener(on_entity_change);
        }

        void on_entity_change(ISceneObject en, int act)
        {
            switch ((MapManager.Action)act)
            {
                case MapManager.Action.Add:
                    add_item(en);
                    break;
                case MapManager.Action.Remove:
                    remove_item(en);
                    break;
                case MapManager.Action.Clear:
                    clear_items();
                    break;
            }
        }

        void add_item(ISceneObject en)
        {
            if (_renderers.ContainsKey(en))
                return;
            var icon = en.mapGenerator != null ? en.mapGenerator.Create(this, en) : create_default_item(en);
            // A null icon, from no generator and no matching symbol, leaves the entity untracked,
            // so a later Add notification tries again.
            if (icon != null)
            {
                _renderers.Add(en, icon);
                icon.Enter();
            }
        }

        void remove_item(ISceneObject en)
        {
            IMapIcon icon;
            if (_renderers.TryGetValue(en, out icon))
            {
                icon.Exit();
                _renderers.Remove(en);
            }
        }

        void clear_items()
        {
            foreach (var it in _renderers.Values)
            {
                it.Exit();
            }
            _renderers.Clear();
        }

        IMapIcon create_default_item(ISceneObject en)
        {
            MapSymbol symbol;
            if (!tryget(en.entityType, out symbol)) return null;
            return symbol.Create(this, en);
        }

        void ITicker.Tick(double now)
        {
            if (!isActiveAndEnabled) return;
            var target = SceneCenter.followTarget as IModelEntity;
            // Without a follow target that is an IModelEntity, icons keep their last positions.
            if (target == null) return;

            var shape = rectTransform.rect;
            var shape_size = shape.size;
            var center = rectTransform.pivot;
            // Moves the rect into pivot-local coordinates. For example, 200x100 with pivot
            // (0.5,0.5) gives position (-100,-50), so mycenter is (0,0) and radius_min is 50.
            shape.position = -Vector2.Scale(shape_size, center);
            var mycenter = shape.center;
            var radius_min = Mathf.Min(shape_size.x, shape_size.y) * 0.5f;
            foreach (var kv in _renderers)
            {
                var entity = kv.Key;
                var icon = kv.Value;
                // Icons whose UpdateNow returns false get neither rotation nor position this tick.
                if (!icon.UpdateNow(now, target)) continue;
                if (icon.rotatable)
                {
                    var rotatable = entity as IRotatable;
                    if (rotatable != null)
                        icon.rectTransform.eulerAngles = new Vector3(0, 0, 180f - rotatable.orientation - _camRotate);
                }
                Vector2 pos;
                if (_control.TryWorld2Map(entity.position, out pos))
                {
                    if (camFollow)
                    {
                        // The offset is measured from the map center supplied through
                        // IMapControl.offset. On a round map it is clamped to the radius: (80,0)
                        // with radius 50 becomes (50,0).
                        var offset = pos - _offset;
                        if (this.shape == ImageShape.Round)
                            offset = Vector2.ClampMagnitude(offset, radius_min);
                        else
                        {
                            Vector2 out_point;
                            // On a rectangular map, when RectMath2F.Interset reports a hit, the
                            // returned point replaces the offset.
                            if (RectMath2F.Interset(shape, mycenter, offset, out out_point))
                                offset = out_point;
                        }
                        var anchor = icon.rectTransform.anchorMin;
                        // Converts from pivot-relative to anchor-relative placement. With size
                        // 200x100, pivot (0.5,0.5) and anchorMin (0,0), this adds (100,50).
                        var insectOffset = Vector2.Scale(shape_size, center - anchor);
                        offset += insectOffset;
                        icon.rectTransform.anchoredPosition = offset;
                    }
                    else
                    {
                        var offset = pos - _offset;
                        var anchor = icon.rectTransform.anchorMin;
                        // Without following, there is no edge clamp, and only the anchor's share
                        // of the size is added.
                        var insectOffset = Vector2.Scale(shape_size, anchor);
                        offset += insectOffset;
                        icon.rectTransform.anchoredPosition = offset;
                    }
                }
            }
        }

        bool tryget(EntityType t, out MapSymbol symbol)
        {
            for (int i = 0; i < _defineSymbols.Length; i++)
            {
                var it = _defineSymbols[i];
                // Flags only need to overlap, so the first symbol in array order wins and the
                // order of _defineSymbols matters.
                if ((it.type & t) != 0)
                {
                    symbol = it;
                    return true;
                }
            }
            symbol = null;
            return false;
        }

        Vector2 IMapControl.offset { set { _offset = value; } }
        public float cameraRotate { set { _camRotate = value; } }
        void IMapControl.OnSceneChange()
        { }

        protected override void OnDisable()
        {
            MapManager.RemoveListener(on_entity_change);
            // Exiting all icons here means the next OnEnable rebuilds them from
            // MapManager.entityList.
            clear_items();
            base.OnDisable();
        }
    }
}
