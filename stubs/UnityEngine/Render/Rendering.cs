// Stand-in for the Unity engine: UnityEngine.Rendering enums
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }

    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum StencilOp
    {
        Keep = 0
    }

    public enum CompareFunction
    {
        Equal = 3,
        LessEqual = 4,
        NotEqual = 6
    }

    public enum ColorWriteMask
    {
        All = 15
    }
}
