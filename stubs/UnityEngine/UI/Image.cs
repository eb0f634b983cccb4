// Stand-in for the Unity engine: Image, RawImage and ILayoutElement
namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    /// <summary>
    /// There is no OnPopulateMesh override here, so every type draws the base full-rect quad with 0
    /// to 1 UVs. Sprite UVs, slicing, tiling and fillAmount therefore have no effect on the mesh,
    /// unlike Unity.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1f;

        public Type type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
                SetVerticesDirty();
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                m_FillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        static Material s_ETC1DefaultUI;
        [SerializeField] Sprite m_Sprite;
        Sprite m_OverrideSprite;

        public static Material defaultETC1GraphicMaterial
        {
            get { return s_ETC1DefaultUI ? s_ETC1DefaultUI : (s_ETC1DefaultUI = new Material(Shader.Find("UI/DefaultETC1"))); }
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                    return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite ? m_OverrideSprite : m_Sprite; }
            set
            {
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public override Texture mainTexture
        {
            get { return overrideSprite ? overrideSprite.texture : s_WhiteTexture; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                    return;
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture
        {
            get { return m_Texture ? m_Texture : s_WhiteTexture; }
        }
    }
}
