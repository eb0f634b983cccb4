/*
 * Shows a pooled 3D prefab as a UI graphic on a 3D canvas. Setting icon or variant flags a reload,
 * and OnRender runs the load enumerator one step per call. Once loading ends, the instance is kept
 * parented to canvas.space, placed at the anchor, and scaled either by canvas.scale times scale or
 * to fit the rect using the setting's bounds. Loading also applies the skin variant and resets the
 * setting's axis rotation.
 */
using System;
using System.Collections;
using game.mono.avatar;
using pure.assetdb;
using pure.refactor;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Assertions;
using pure.utils.debug;
using pure.utils.task;

namespace game.ui
{
    public abstract class Icon3D_Dll : Graphic3D, IValueField<string>, IValueField<float>, IValueField<int>
    {
        /// <summary>
        /// ByNature scales by canvas.scale and scale; ByBoundX and ByBoundY fit the setting's box
        /// to the rect width or height.
        /// </summary>
        public enum SizeMode { ByNature, ByBoundX, ByBoundY }

        [SerializeField]
        [Asset(typeof(GameObject), "")]
        private string _iconId;
        /// <summary>
        /// Skin variant index passed to SkinVariantBuilder; changing it reloads the whole prefab.
        /// </summary>
        private int _variant;

        public string icon
        {
            get { return _iconId; }
            set { if (_iconId != value) { _iconId = value; _invalid.Add(InvalidateType.Prefab); } }
        }

        public int variant
        {
            get { return _variant; }
            set { if (_variant != value) { _variant = value; _invalid.Add(InvalidateType.Prefab); } }
        }

        public Icon3DSetting_Dll setting { get; private set; }
        private IEnumerator _process;

        [SerializeField]
        public SizeMode sizeMode = SizeMode.ByNature;

        [NonSerialized]
        private GameObject _go;

        private readonly SkinBoneEffect _bones = new SkinBoneEffect();

        /// <summary>
        /// Only the Prefab flag is read, and it restarts loading in OnRender.
        /// </summary>
        private InvalidateCache _invalid = new InvalidateCache();

        [SerializeField]
        public float scale = 1;

        public override GameObject renderTarget { get { return _go; } }

        #region IValueField
        void IValueField<string>.SetValue(string val)
        {
            icon = val;
        }

        void IValueField<int>.SetValue(int val)
        {
            variant = val;
        }

        int IValueField<int>.GetValue()
        {
            return _variant;
        }

        float IValueField<float>.GetValue()
        {
            return scale;
        }

        void IValueField<float>.SetValue(float val)
        {
            scale = val;
        }

        string IValueField<string>.GetValue()
        {
            return icon;
        }
        #endregion

        protected override void OnEnter()
        {
            // Without a canvas nothing is flagged, and an empty icon id also leaves the flag
            // unset.
            if (!canvas) { return; }
            if (!string.IsNullOrEmpty(_iconId))
            {
                _invalid.Add(InvalidateType.Prefab);
            }
        }

        /// <summary>
        /// Returns the previous instance first, so the icon is empty while loading; an empty id
        /// leaves it empty, and a failed load does too after logging an error.
        /// </summary>
        private IEnumerator load()
        {
            remove_target();
            if (string.IsNullOrEmpty(_iconId)) { yield break; }
            PrefabLoader l = new PrefabLoader();
            IEnumerator p = instantLoad ? l.Read(_iconId, AssetLife.SceneLife) : l.Load(_iconId, AssetLife.SceneLife);
            while (p.MoveNext()) { yield return null; }
            if (!l.prefab) { GlobalLogger.Error("load icon3d " + _iconId + " fail"); yield break; }
            _go = GameObjectPool.Get(l.prefab, LifeMode.SceneLife);
            setting = _go.GetComponent<Icon3DSetting_Dll>();
            Setlayer(_go);
            GameObjectUtils.SetActive(_go, true);
            // World placement is kept here; OnRender sets local position and scale afterwards.
            _go.transform.SetParent(canvas.space);

            SkinVariantBuilder v = new SkinVariantBuilder();
            v.obj = _go;
            v.variant = _variant;
            v.effects = _bones;
            v.Execute();
            _bones.Play();
            // Resets the axis so a reused instance starts unrotated.
            if (setting && setting.axis) { setting.axis.transform.localRotation = Quaternion.identity; }
            MarkRebuild();
        }

        private void remove_target()
        {
            if (_go)
            {
                GameObjectPool.Back(_go);
            }
            _go = null;
            setting = null;
            _bones.Clear();
            MarkRebuild();
        }

        protected override void OnExit()
        {
            remove_target();
            _invalid.Clear();
        }

        /// <summary>
        /// Scale is canvas.scale times scale, so 2 and 1.5 give 3 on each axis; a rebuild is marked
        /// only when position or scale actually changes.
        /// </summary>
        private void calc_translate()
        {
            Vector3 v = Vector3.zero;
            if ((policy & PositionPolicy.CalcPosition) != 0)
            {
                v = CalcWorldByAnchor(anchor);
            }
            Vector3 s = Vector3.one * (canvas.scale * scale);
            Transform t = _go.transform;
            if (t.localPosition != v)
            {
                t.localPosition = v;
                MarkRebuild();
            }
            if (t.localScale != s)
            {
                t.localScale = s;
                MarkRebuild();
            }
        }

        private void calc_autosize()
        {
            Transform t = _go.transform;
            Vector3 v = Vector3.zero;
            if ((policy & PositionPolicy.CalcPosition) != 0)
            {
                v = CalcWorldByAnchor(anchor);
            }
            if (t.localPosition != v)
            {
                t.localPosition = v;
                MarkRebuild();
            }
            // With no setting box, autosize uses the same scale as calc_translate.
            if (!setting || !setting.box)
            {
                Vector3 s = Vector3.one * (canvas.scale * scale);
                if (s != t.localScale)
                {
                    t.localScale = s;
                    MarkRebuild();
                }
                return;
            }
            // Projects the box corners from the object's world position to the screen and scales
            // so their span matches the rect: a 200-wide rect over a 100-pixel span gives 2.
            // Neither scale nor canvas.scale is used here.
            Vector3 ori = t.position;
            Bounds b = setting.bounds;
            Vector3 xy0 = canvas.cam.WorldToScreenPoint(ori + b.min);
            Vector3 xy1 = canvas.cam.WorldToScreenPoint(ori + b.max);
            float fit = sizeMode == SizeMode.ByBoundX ? (rectTransform.rect.width / (xy1.x - xy0.x)) : (rectTransform.rect.height / (xy1.y - xy0.y));
            Vector3 s2 = Vector3.one * fit;
            if (t.localScale != s2)
            {
                t.localScale = s2;
                MarkRebuild();
            }
        }

        protected override void OnRender()
        {
            if (!canvas) { return; }
            if (_invalid.Contains(InvalidateType.Prefab))
            {
                // Clearing all flags before restarting means a change made during loading flags a
                // fresh load on a later call, which abandons the current one.
                _invalid.Clear();
                _process = load();
            }
            // While loading, nothing below runs.
            if (_process != null && _process.MoveNext()) { return; }
            _process = null;
            if (!_go) { return; }
            // Reparents if the canvas space changed after loading.
            if (canvas.space && (_go.transform.parent != canvas.space))
            {
                _go.transform.SetParent(canvas.space);
                MarkRebuild();
            }
            if ((sizeMode == SizeMode.ByBoundX || sizeMode == SizeMode.ByBoundY))
            {
                calc_autosize();
            }
            else
            {
                calc_translate();
            }
        }

        public override void OnOrderChange(int v)
        {
            if (_go)
            {
                // v is applied as the layer of the instance and all its children.
                GameObjectUtils.SetLayerRecusive(_go.transform, v);
            }
        }
    }
}
