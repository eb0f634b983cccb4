/*
 * Replaces the Image's generated geometry with the vertices, UVs and triangle indices of an
 * ImageMesh_Dll asset, tinting every vertex with the Image's color. OnEnable copies the asset's
 * sprite onto the Image and caches the components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace game.ui
{
    public abstract class ImageMeshEditor_Dll: BaseMeshEffect
    {
        public pure.ui.ImageMesh_Dll mesh;

        Image _image;
        RectTransform _rectTransform;
        protected override void OnEnable()
        {
            base.OnEnable();
            if(!this._image)
            {
                _image = GetComponent<Image>();
            }
            if(mesh)
            {
                _image.sprite = mesh.sprite;
            }
            if(!this._rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
        }
        public override void ModifyMesh(VertexHelper vh)
        {
            // A mesh with no indices leaves the Image's own quad untouched.
            if(mesh && mesh.indices.Length > 0)
            {
                vh.Clear();
                var vertices = new List<UIVertex>();
                var ss = mesh.vertices;
                var color = _image.color;
                for(int i = 0; i < ss.Length; i++)
                {
                    UIVertex uiv = new UIVertex();
                    uiv.color = color;
                    uiv.position = ss[i];
                    // uvs must have at least as many entries as vertices.
                    uiv.uv0 = mesh.uvs[i];
                    vertices.Add(uiv);
                }

                var indices = new List<int>(mesh.indices);
                vh.AddUIVertexStream(vertices, indices); 
            }
        }
    }
}
