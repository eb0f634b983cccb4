/*
 * Draws the current navigation path on the map as a row of sprite dots and hides the dots the
 * followed unit has already passed. Each tick it fetches the path array from the top host task and
 * compares it by reference; a new array rebuilds the dots from all waypoints and resets the passed
 * count. The tick then moves _index forward to the last segment the unit is inside, and
 * OnPopulateMesh emits one quad for each dot from _index onward. Dot positions are map coordinates
 * from the map control, shifted by the pivot so they sit in this rect's local space.
 */
using System.Collections.Generic;
using game.ai.machine;
using game.manager;
using game.physic;
using pure.database;
using pure.ticker;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using pure.utils.mathTools;
using pure.physic;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine.Sprites;

namespace game.ui
{
    public class MapMovePath_Dll : MaskableGraphic,IMapControl,ITicker
    {

        private readonly pure.utils.tween.calc.PathInterpolator _interpolator =
            new pure.utils.tween.calc.PathInterpolator();
       
        private NavCppPath[] _paths;
        public Sprite sprite;
        public float step = 1;
        public float dotSize;

        public MapControl_Dll control;
        private Vector2[] _vertics;
        /// <summary>
        /// Index of the first dot still drawn; dots before it count as passed.
        /// </summary>
        private int _index;


        public Vector2 offset { get; set; }
        public float cameraRotate { get; set; }

        public void OnSceneChange()
        {

        }
        
        
        static NavCppPath[] fetch_path()=>HostTaskManager.Peek()?.paths;

        public override Material material
        {
            get
            {
                if (m_Material)
                    return m_Material;
                // Sprites with a split alpha texture need the ETC1 material to combine colour and
                // alpha.
                if (sprite && sprite.associatedAlphaSplitTexture != null)
                    return Image.defaultETC1GraphicMaterial;

                return defaultMaterial;
            }
            set => base.material = value;
        }

        public override Texture mainTexture => sprite != null ? sprite.texture : s_WhiteTexture;

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            if (!sprite)
            {
                canvasRenderer.SetAlphaTexture(null);
                return;
            }
            var alphaTex = sprite.associatedAlphaSplitTexture;
            if (!alphaTex)
                return;
            canvasRenderer.SetAlphaTexture(alphaTex);
        }

        void make_graphic_node(IList<Vector3> pos)
        {

            _interpolator.waypoints = pos;

            // The count is truncated, so a path of 10.5 units with step 1 gives 10 dots.
            var count =(int)(_interpolator.totalDistance / step);

            _vertics = new Vector2[count];
            _index = 0;
            var pivot = rectTransform.pivot * rectTransform.rect.size;
            for (int i = 0; i < count; i++)
            {
                // Sample fractions run from 0 up to (count-1)/count, so the last dot falls short
                // of the path end; with 10 dots the fractions are 0, 0.1 … 0.9.
                var value = _interpolator.Interpolate((float) i / count); 
                control.TryWorld2Map(value, out Vector2 v2);
                _vertics[i]= v2+ pivot;
            }
            SetVerticesDirty();
        }

    

        void make()
        {
            // With no path, the dots are cleared and the mesh is rebuilt empty.
            if (_paths == null)
            {
                _vertics = null;
                SetVerticesDirty();
                return;
            }
            using (var list = new RecycleListVO<Vector3>())
            {
                var verts = list.list;
                // Waypoints from every path segment are appended in order to one pooled list, and
                // the array is copied out before the pool takes the list back.
                foreach (var navCppPath in _paths)
                {
                    navCppPath.GetWaypoint(list.list);
                }
                make_graphic_node(verts.ToArray());
            }
            
        }


        protected override void OnEnable()
        {
            base.OnEnable();
            make();
        }

        public void Tick(double now)
        {
            var newPath = fetch_path();
            // The check is by reference, so a rebuild happens only when the host task hands over a
            // different array.
            if (newPath != _paths)
            {
                _paths = newPath; 
               make();
            }
            if(_vertics!=null)
            {
                var index = find_pass_point();
                if (index != _index)
                {
                    _index = index;
                    SetVerticesDirty();
                }
            }
        }


        int find_pass_point()
        {

            var self = SceneCenter.followTarget;
            if (self == null) return _index;
            
            if(!control.TryWorld2Map(self.position, out var me))
                return _index;

            var pivot = rectTransform.pivot * rectTransform.rect.size;
            me += pivot;
            // The search starts at _index, so the passed count only grows until a new path resets
            // it to 0.
            for (int i = _index; i < _vertics.Length-1; ++i)
            {
                var from = _vertics[i];
                var to   = _vertics[i+1];
                // A negative dot product means the unit is inside the circle whose diameter is the
                // segment. From (0,0) to (2,0) with the unit at (1,0.5): (-1,-0.5)·(1,-0.5) =
                // -0.75, so dot i counts as passed.
                if (VectorMath.Dot(from - me, to - me) < 0)
                    return i + 1;
            }

            return _index;
        }

 

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if(sprite && _vertics!=null)
            {
                for (var i = _index; i < _vertics.Length; i++)
                {
                    add_line(_vertics[i], vh);
                }
            }
  
        }

        void add_line(Vector2 v, VertexHelper toFill)
        {

            // Each dot is a rect at v grown by dotSize through Extend, textured with the sprite's
            // outer UVs mapped across the rect.
            var rect = new Rect(v.x, v.y, 0, 0).Extend(dotSize, dotSize);

            Vector4 uv = DataUtility.GetOuterUV(sprite);
            var uvRect = new Rect(uv.x, uv.y, uv.z - uv.x, uv.w - uv.y);
            v = rect.position;

            // The quad is written into buffers shared through VectorMath, so they are refilled for
            // every dot.
            Vector3[] verts = VectorMath.verts;
            UIVertex[] vertex = VectorMath.vertex;
            
            verts[0] = new Vector3(rect.x, rect.y) ;
            verts[1] = new Vector3(rect.x, rect.yMax);
            verts[2] = new Vector3(rect.xMax, rect.yMax);
            verts[3] = new Vector3(rect.xMax, rect.y);

            for (var i = 0; i < 4; ++i)
            {
                var pos = verts[i];
                vertex[i].position =  pos ;
                vertex[i].uv0 = GraphicTools.TransferUV(pos, rect, uvRect);
                vertex[i].color = color;
            }

            toFill.AddUIVertexQuad(vertex);
        }
    }
}
