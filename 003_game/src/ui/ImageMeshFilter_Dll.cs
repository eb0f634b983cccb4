/*
 * Holds a serialized ImageMesh_Dll reference that other code can read or replace.
 */
using pure.ui;
using UnityEngine;
namespace game.ui
{
    public abstract class ImageMeshFilter_Dll: MonoBehaviour
    {
        [SerializeField]
        ImageMesh_Dll _mesh;

        public ImageMesh_Dll mesh
        {
            get
            {
                return _mesh;
            }
            set
            {
                _mesh = value;
            }
        }
    }
}
