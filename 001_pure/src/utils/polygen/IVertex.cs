/*
 * Vertex contract that converts to a Vector3 and is set from components or a Vector3.
 */
namespace pure.utils.polygen
{
    public interface IVertex
    {
        UnityEngine.Vector3 ToVec();

        void Set(float nx, float ny, float nz);
        
        void Set(UnityEngine.Vector3 position);
    }
}
