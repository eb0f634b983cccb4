/*
 * Renders rich text whose markup is parsed into tags, and each tag adds its own mesh, sprite
 * graphics and child objects on top of the plain glyphs. make_tags caches the parsed string and
 * tag array against the raw text, and layout sizing, mesh building, dirtying and clicks all share
 * that cache. If any tag's asset is missing, mesh building starts a loader coroutine that dirties
 * vertices again when it finishes. Once all assets are ready, the tags fill the sprite graphic and
 * lay out child objects at the end of the frame. Clicks hit-test each tag and report its index and
 * data to listeners.
 */
using System.Collections;
using System.Collections.Generic;
using pure.database;
using pure.lang;
using pure.ui;
using pure.utils.events;
using pure.utils.fileTools;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

namespace game.ui
{
    public abstract class PRichText_Dll : TextBase, IPointerClickHandler, ILangElement, IValueField<string>, IUIClickable<string>, IEventDispatcher<string, string>, IEventInvoker, ILuaEvent
    {
        [SerializeField] private bool _multiLang = true;

        public bool multiLang
        {
            get { return _multiLang; }
            set { _multiLang = value; }
        }

        public GameObject talkIcon;

        public string langContent => text;

        [SerializeField] private string _langKey = string.Empty;

        string ILangElement.langKey
        {
            get { return _langKey; }
            set { _langKey = value; }
        }

        void ILangElement.Restore(string val)
        {
            text = val;
        }

        void IValueField<string>.SetValue(string val)
        {
            text = val;
        }

        string IValueField<string>.GetValue()
        {
            // Returns the raw stored string, markup included, which is the string make_tags
            // parses.
            return m_Text;
        }

        [SerializeField] private PSpriteGraphic_Dll _spriteGraphic;

        private RectTransform _movieContent;

        public PSpriteGraphic_Dll spriteGraphic
        {
            get { return _spriteGraphic; }
            set
            {
                // Assigning the same reference does nothing. A new non-null graphic gets its rect
                // normalized, and any change forces a mesh and graphic rebuild.
                if (_spriteGraphic != value)
                {
                    _spriteGraphic = value;
                    if (_spriteGraphic)
                        _spriteGraphic.rectTransform.NormalizeRectTransform();
                    SetVerticesDirty();
                }
            }
        }

        private SimpleEvent<string, string> _events = new SimpleEvent<string, string>();

        private readonly UIVertex[] _temp_verts = new UIVertex[4];

        public override float preferredWidth
        {
            get
            {
                var settings = GetGenerationSettings(Vector2.zero);
                // Measures the tag-processed string rather than the raw markup, so the width
                // follows what is actually drawn. The generator works in pixels, and dividing by
                // pixelsPerUnit converts the result to layout units.
                return cachedTextGeneratorForLayout.GetPreferredWidth(make_tags(), settings) / pixelsPerUnit;
            }
        }

        public override float preferredHeight
        {
            get
            {
                // Height is measured with the current pixel-adjusted width as the wrap limit and
                // zero as the height extent.
                var settings = GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(make_tags(), settings) / pixelsPerUnit;
            }
        }


        override protected void Awake()
        {
            base.Awake();

            if (_spriteGraphic)
            {
                _spriteGraphic.rectTransform.NormalizeRectTransform();
            }
        }

        protected override void OnEnable()
        {
            if (_spriteGraphic)
                _spriteGraphic.enabled = true;
            base.OnEnable();
        }

        [System.NonSerialized] private string _rtext;
        [System.NonSerialized] private string _html;

        /// <summary>
        /// Reparses only when m_Text differs from the last parsed string. Setting the same text
        /// again returns the cached _html and leaves _tags untouched. Empty text, or rich text
        /// turned off, yields the raw string and an empty tag array, which makes OnPopulateMesh
        /// fall back to plain text.
        /// </summary>
        private string make_tags()
        {
            if (m_Text == _rtext)
                return _html;

            // Cleared first so a tag array from older text never survives a text change, even on
            // the early-return branch.
            _tags = ZeroBuffer<ITextTag>.Buffer;
            if (string.IsNullOrEmpty(m_Text) || !supportRichText)
            {
                _rtext = m_Text;
                _html = m_Text;
                return _html;
            }

            _html = HtmlParser.Parse(this, m_Text, out var tags);
            _tags = tags;
            _rtext = m_Text;
            return _html;
        }

        private ITextTag[] _tags = ZeroBuffer<ITextTag>.Buffer;

        /// <summary>
        /// Returns true for an empty tag array, so plain text never starts loading.
        /// </summary>
        private bool asset_ready()
        {
            for (int i = 0; i < _tags.Length; ++i)
            {
                if (!_tags[i].isAssetReady)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Inactive text draws nothing. With tags, the processed string is drawn and each tag adds
        /// its mesh. If assets are still missing, loading restarts and child layout is skipped;
        /// otherwise child objects are laid out at the end of the frame.
        /// </summary>
        override protected void OnPopulateMesh(VertexHelper vh)
        {
            if (!this.IsActive())
            {
                vh.Clear();
                return;
            }

            make_tags();
            if (_tags.Length == 0)
            {
                base.OnPopulateMesh(vh);
                return;
            }

            draw_text(vh, _html);
            for (int i = 0; i < _tags.Length; ++i)
            {
                _tags[i].FillTextMesh(vh);
            }

            if (!asset_ready())
            {
                // The previous loader is stopped first, so at most one load_process runs per
                // component.
                stop_loading();
                _loading = StartCoroutine(load_process());
                return;
            }

            StartCoroutine(draw_movie());
        }

        /// <summary>
        /// Besides setting the usual dirty flag, this refreshes the tags. Once every asset is
        /// ready, it also returns child objects from the previous pass to the pool and lets each
        /// tag fill the sprite graphic inside a PSpriteGraphic_Dll.Guard scope that is disposed
        /// after the loop. Inactive components skip all of this.
        /// </summary>
        public override void SetVerticesDirty()
        {
            if (!this.IsActive())
            {
                return;
            }

            base.SetVerticesDirty();
            make_tags();
            if (asset_ready())
            {
                clear_movie();
                using (var gg = new PSpriteGraphic_Dll.Guard(_spriteGraphic))
                {
                    for (int i = 0; i < _tags.Length; ++i)
                    {
                        _tags[i].FillGraphic();
                    }
                }
            }
        }

        private Coroutine _loading;

        /// <summary>
        /// Loads missing assets one tag at a time, stepping each tag's loader once per frame until
        /// it finishes. After one extra frame, SetVerticesDirty takes the ready path and requests a
        /// mesh rebuild, which then reaches draw_movie.
        /// </summary>
        private IEnumerator load_process()
        {
            for (int i = 0; i < _tags.Length; ++i)
            {
                if (!_tags[i].isAssetReady)
                {
                    var loading = _tags[i].LoadAsset();
                    while (loading.MoveNext())
                        yield return null;
                }
            }

            yield return null;
            SetVerticesDirty();
        }

        /// <summary>
        /// Waits for the end of the frame, then creates the child container under this text the
        /// first time it is needed. The container's hide flags keep it out of saved scenes and
        /// builds. Each tag then places its child objects in it.
        /// </summary>
        private IEnumerator draw_movie()
        {
            if (!IsActive())
                yield break;
            yield return Yielders.endOfFrame;

            if (!_movieContent)
            {
                _movieContent = UIUtiltiy.GetUIContainer(HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild);
                _movieContent.SetParent(rectTransform, false);
            }

            for (int i = 0; i < _tags.Length; ++i)
            {
                _tags[i].FillMovie(_movieContent);
            }
        }

        private void clear_movie()
        {
            if (!_movieContent)
                return;

            // Each pass detaches the first child before pooling it; detaching is what lowers
            // childCount and ends the loop.
            while (_movieContent.childCount > 0)
            {
                var child = _movieContent.GetChild(0).gameObject;
                child.transform.SetParent(null, false);
                global::pure.utils.memory.GameObjectPool.Back(child);
            }
        }

       

        /// <summary>
        /// Dropping the cached parse and tags forces a full reparse when the component is enabled
        /// again.
        /// </summary>
        protected override void OnDisable()
        {
            clear_movie();
            stop_loading();

            StopAllCoroutines();
            _rtext = string.Empty;
            _html = string.Empty;
            _tags = ZeroBuffer<ITextTag>.Buffer;

            if (_spriteGraphic)
                _spriteGraphic.enabled = false;

            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            clear_movie();
            _events.RemoveAllListeners();
            base.OnDestroy();
        }

        private void stop_loading()
        {
            if (_loading != null)
                StopCoroutine(_loading);
            _loading = null;
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData evt)
        {
            if (_tags == null || _tags.Length == 0)
                return;

            Vector2 localCursor;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, evt.position, evt.pressEventCamera, out localCursor);
            for (int i = 0; i < _tags.Length; ++i)
            {
                // Every tag that contains the point fires, not only the first. The payload joins
                // the tag's index and data; for example, tag 2 with data "shop" sends "2 | shop"
                // together with this object's name.
                if (_tags[i].HitTest(localCursor))
                {
                    _events.Invoke(name, $"{i} | {_tags[i].data}");
                }
            }
        }

        void IEventDispatcher<string, string>.AddListener(System.Action<string, string> action)
        {
            _events.AddListener(action);
        }

        void IEventDispatcher<string, string>.RemoveListener(System.Action<string, string> action)
        {
            _events.RemoveListener(action);
        }

        void ILuaEvent.AddListener(LuaFunction call)
        {
            _events.AddListener(call.Cast<System.Action<string, string>>());
        }

        void ILuaEvent.RemoveListener(LuaFunction call)
        {
            _events.RemoveListener(call.Cast<System.Action<string, string>>());
        }

        void IEventInvoker.RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        private void draw_text(VertexHelper toFill, string str)
        {
            if (font == null)
                return;

            // Turns off the font-texture-rebuilt callback while the generator runs. Every exit
            // after generation turns it back on.
            m_DisableFontTextureRebuiltCallback = true;
            Vector2 extents = rectTransform.rect.size;
            var settings = GetGenerationSettings(extents);
            // Uses the full rect size as the generation extents. PopulateWithErrors passes this
            // object as the context for generator warnings.
            cachedTextGenerator.PopulateWithErrors(str, settings, gameObject);

            // Apply the offset to the vertices
            IList<UIVertex> verts = cachedTextGenerator.verts;
            float unitsPerPixel = 1 / pixelsPerUnit;
            int vertCount = verts.Count;

            if (vertCount <= 0)
            {
                toFill.Clear();
                m_DisableFontTextureRebuiltCallback = false;
                return;
            }


            // Snaps the first glyph vertex to the pixel grid and shifts every glyph by the same
            // amount. For example, a first vertex at x 10.3 units snapped to 10 gives an x offset
            // of -0.3. When snapping changes nothing, the offset is zero and the else branch runs.
            Vector2 roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel;
            roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;

            toFill.Clear();
            if (roundingOffset != Vector2.zero)
            {
                for (int i = 0; i < vertCount; ++i)
                {

                    // Glyph vertices come in groups of four. i & 3 cycles from 0 to 3 over the
                    // scratch array, and a quad is emitted on every fourth vertex; for example, i
                    // = 5 fills slot 1 of the second quad.
                    int tempVertsIndex = i & 3;
                    _temp_verts[tempVertsIndex] = verts[i];
                    _temp_verts[tempVertsIndex].position *= unitsPerPixel;
                    _temp_verts[tempVertsIndex].position.x += roundingOffset.x;
                    _temp_verts[tempVertsIndex].position.y += roundingOffset.y;
                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(_temp_verts);
                }
            }
            else
            {
                for (int i = 0; i < vertCount; ++i)
                {
                    int tempVertsIndex = i & 3;
                    _temp_verts[tempVertsIndex] = verts[i];
                    _temp_verts[tempVertsIndex].position *= unitsPerPixel;
                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(_temp_verts);
                }
            }

            m_DisableFontTextureRebuiltCallback = false;
        }

    }
}
