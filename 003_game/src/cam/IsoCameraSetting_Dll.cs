/*
 * Drives an orthographic isometric camera that follows a target, keeps its view inside a
 * rectangular scene area, and converts between world and map coordinates. IsoCamData_Dll supplies
 * offset, distance, height, elasticity and ignored layers; the component reads them in Awake and
 * ensure_camera, which also registers the camera with SceneCenter when the data type is SCENE.
 * Each UpdateFollow call eases a look point toward the target, adds any averaged shake from the
 * CameraShaker, and passes the result to move_camera_to. That method measures the view's ground
 * footprint through calculate_boundary and shifts the look point so the footprint stays inside the
 * scene rectangle. Targets added with AssignFollower take precedence over
 * SceneCenter.followTarget, with the most recently added one followed.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.physic;
using game.ui;
using pure.refactor;
using pure.scene.enumerators;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;
using CameraType = pure.scene.enumerators.CameraType;

namespace game.cam
{

    public abstract class IsoCamData_Dll : ScriptableObject
    {
        public enum ScalarAxis
        {
            X, Y, Z
        }

        public CameraType type;
        public Vector3 offset;
        /// <summary>
        /// ensure_camera clears these bits from the camera's culling mask, so any layer set here is
        /// not rendered.
        /// </summary>
        [LayerType]
        public int ignoreLayers;

        public float distance = 7;
        public float height = 3;
        /// <summary>
        /// Copied into the component's elaticity in Awake; UpdateFollow multiplies it by 0.01, so 1
        /// closes 1% of the remaining gap per call and 100 jumps straight to the target.
        /// </summary>
        [Range(1, 100)]
        public float elaticity = 1;

        public Axis scalarAxis = Axis.Y;
        public Vector2 range = new Vector2(3, 20);

    }

    [RequireComponent(typeof(Camera))]
    public abstract class IsoCameraSetting_Dll : MonoBehaviour, ICameraControl
    {
        /// <summary>
        /// Static scratch buffer shared by every instance; calculate_boundary overwrites all four
        /// entries on each call, so its contents are valid only until the next call on any camera.
        /// </summary>
        private static readonly Vector3[] frustum = new Vector3[4];

        public DepthTextureMode depthMode;
        public IsoCamData_Dll data;

        public Sprite mapSprite;
        /// <summary>
        /// Last look point accepted by move_camera_to; UpdateFollow eases from it toward the new
        /// target point.
        /// </summary>
        private Vector3 _lookat;

        /// <summary>
        /// Makes the first UpdateFollow jump straight to the target instead of easing from the zero
        /// point set in ensure_camera.
        /// </summary>
        private bool _started;

        public float elaticity { get; set; }
        /// <summary>
        /// Orthographic size read from the camera at setup; set_size rejects any size more than one
        /// unit away from it.
        /// </summary>
        public float rawOrthsize { get; set; }
        public Vector2 followOffset { get; set; }
        public Rect renderArea { get; private set; }

        private Camera _camera;
        private Transform _transform;

        /// <summary>
        /// Last size applied to the camera, so set_size can skip changes smaller than 1e-5.
        /// </summary>
        private float _currentSize;

        void ICameraControl.Rotate(CameraOrbit rot)
        {
        }

        void ICameraControl.ResetRotate()
        {
        }

        public Vector3 position => transform.position;
        public Quaternion rotation => transform.rotation;
        public Vector3 focusPosition { get; private set; }
        public CameraViewMode viewMode
        {
            get => CameraViewMode.BIRD;
            set { }
        }

        /// <summary>
        /// Caches the transform, configures the camera once, then publishes the global shadow
        /// intensity and a white weather color to all shaders.
        /// </summary>
        protected void Awake()
        {
            _transform = transform;
            ensure_camera();

            elaticity = data ? data.elaticity : 1;
            Shader.SetGlobalFloat("pure_ShadowIntensity", shadowIntensity);
            Shader.SetGlobalColor("pure_WeatherColor", Color.white);
        }

        /// <summary>
        /// Runs its body only once, guarded by _camera. It strips ignored layers from the culling
        /// mask, records the starting orthographic size, and places the camera over the world
        /// origin before registering it as the scene camera when the data type is SCENE.
        /// </summary>
        void ensure_camera()
        {
            if (_camera)
                return;

            _camera = GetComponent<Camera>();
            _camera.depthTextureMode = depthMode;

            int layers = _camera.cullingMask;
            // For example, a mask of 0b1111 with ignoreLayers 0b0100 becomes 0b1011.
            layers &= ~data.ignoreLayers;
            _camera.cullingMask = layers;

            rawOrthsize = _camera.orthographicSize;
            _currentSize = _camera.orthographicSize;
            // This is the only call that passes rotate true, so the camera's facing and
            // SceneCenter.cameraRotate are set here and later moves keep that rotation.
            move_camera_to(Vector3.zero, true);

            if (data.type == CameraType.SCENE)
            {
                SceneCenter.mainCamera = _camera;
                SceneCenter.camCtrl = this;
                if (Application.isPlaying)
                {
                    name = "__iso_cam_main__";
                }
            }
        }

        /// <summary>
        /// With rawOrthsize 5, a request of 5.5 is applied and 6.5 is ignored; a request equal to
        /// the current size within 1e-5 leaves the camera untouched.
        /// </summary>
        void set_size(float val)
        {
            if (Mathf.Abs(rawOrthsize - val) > 1)
                return;

            if (Mathf.Abs(_currentSize - val) > 0.00001f)
            {
                _camera.orthographicSize = val;
                _currentSize = val;
            }
        }

        /// <summary>
        /// Leaves the camera where it is when data or the camera is missing, there is no target, or
        /// the target entity has stopCameraLock set.
        /// </summary>
        public void UpdateFollow()
        {
            if ( !data || !_camera )
                return;

            IMovable tgt = currentTarget;
            if (tgt == null)
                return;

            IModelEntity entity = tgt as IModelEntity;
            if (entity != null && entity.attackCollection.stopCameraLock)
                return;

            focusPosition = tgt.position;
            if (entity != null)
            {
                // Model entities are followed at their render position rather than their logical
                // position.
                focusPosition = entity.renderCollection.renderPos;
            }

            Vector3 look = focusPosition + data.offset;
            Vector3 lerpedLook;
            if (!_started)
            {
                lerpedLook = look;
                _started = true;
            }
            else
            {
                // With elaticity 10, e is 0.1, so each call moves the look point 10% of the way
                // from _lookat to the target.
                float e = 0.01f * elaticity;
                lerpedLook = Vector3.Lerp(_lookat, look, e);
            }

            Vector3 offset = Vector3.zero;
            Vector3 shaken = lerpedLook;
            // Starting at zero makes the shaker return a plain average of the active shake sizes.
            float orth = 0;
            if (shaker.Get(ref offset, ref orth))
            {
                shaken += offset;
                set_size(orth);
            }
            else
            {
                set_size(rawOrthsize);
            }

            move_camera_to(shaken);
            // move_camera_to stores the shaken point in _lookat; resetting it to the unshaken
            // point keeps a shake offset from feeding into the next lerp. If move_camera_to
            // returned early, _lookat keeps its old value and this check fails.
            if (_lookat == shaken)
                _lookat = lerpedLook;
        }

        void move_camera_to(Vector3 look, bool rotate = false)
        {
            // Camera height is taken from the look point before clamping, so clamping only shifts
            // x and z.
            float upside = look.y + data.height;
            // For a camera pitched down, forward.y is negative, so e is the sine of the downward
            // pitch: 30 degrees gives 0.5 and makes the scene rectangle twice as tall as its pixel
            // size implies.
            float e = -_transform.forward.y;
            Rect boundary = update_scene_size(e);
            if (!calculate_boundary(look, out Rect r))
            {
                return;
            }

            _lookat = look;
            // Rect x is world x and rect y is world z. The scene rectangle starts at 0, so an
            // overflow on the low side equals r.x itself: r.x of -2 moves the look point 2 units
            // right.
            if (r.x < boundary.x)
            {
                look.x -= r.x;
                r.x = 0;
            }

            // An overflow on the high side moves the look point back by the overshoot and places
            // the footprint flush with the far edge.
            if (r.xMax > boundary.xMax)
            {
                look.x -= r.xMax - boundary.xMax;
                r.x = boundary.xMax - r.width;
            }

            if (r.y < boundary.y)
            {
                look.z -= r.y;
                r.y = 0;
            }

            if (r.yMax > boundary.yMax)
            {
                look.z -= r.yMax - boundary.yMax;
                r.y = boundary.yMax - r.height;
            }

            // The camera sits distance units toward world -z from the look point and height units
            // above it, matching the placement calculate_boundary measured.
            Vector3 pos = look;
            pos += Vector3.back * data.distance;
            pos.y = upside;
            _transform.position = pos;
            if (rotate)
            {
                _camera.transform.LookAt(look);
                SceneCenter.cameraRotate = Quaternion.LookRotation(_transform.forward, _transform.up);
            }

            // Stores the clamped ground footprint of the view, in the same x/z rectangle space as
            // the scene bounds.
            renderArea = r;
        }

        /// <summary>
        /// Moves the camera to the candidate position first, so the viewport corners reflect that
        /// position. Returns false without a rectangle when the projection matrix contains NaN or
        /// all four corners come back as zero.
        /// </summary>
        bool calculate_boundary(Vector3 pos, out Rect r)
        {
            r = Rect.zero;
            pos += Vector3.back * data.distance;
            pos.y += data.height;
            _transform.position = pos;

            var mat = _camera.projectionMatrix;
            if (VectorMath.IsNaN(mat))
            {
                return false;
            }

            frustum[0] = _camera.ViewportToWorldPoint(new Vector3(0, 0));
            frustum[1] = _camera.ViewportToWorldPoint(new Vector3(1, 0));
            frustum[2] = _camera.ViewportToWorldPoint(new Vector3(1, 1));
            frustum[3] = _camera.ViewportToWorldPoint(new Vector3(0, 1));
            if (frustum[0] == Vector3.zero &&
                frustum[1] == Vector3.zero &&
                frustum[2] == Vector3.zero &&
                frustum[3] == Vector3.zero)
            {
                return false;
            }

            Plane plane = new Plane(Vector3.up, 0);
            // Despite its name this is the view direction; each corner is cast along it onto the y
            // = 0 ground plane.
            Vector3 up = _transform.forward;
            for (int i = 0; i < 4; i++)
            {
                Ray ray = new Ray(frustum[i], up);
                plane.Raycast(ray, out float enter);
                frustum[i] = ray.GetPoint(enter);
                //看高度转换下Y坐标
                frustum[i] = new Vector3(frustum[i].x, frustum[i].z, 0);
            }

            r = frustum.CaculateBoundary();

            return true;
        }

        /// <summary>
        /// Converts the pixel scene size to world units and stretches the depth by the pitch
        /// factor: 1024 by 1024 pixels at 40 per unit with a factor of 0.5 gives 25.6 by 51.2.
        /// </summary>
        Rect update_scene_size(float distorsion)
        {
            return new Rect(0, 0,
                (sceneSize.x / pixelPerUnit),
                (sceneSize.y / pixelPerUnit) / distorsion);
        }

        /// <summary>
        /// Scales world z by the sine of the camera's tilt implied by height and distance. With
        /// height 3 and distance 7 that factor is about 0.394, so world (10, 0, 10) maps to (400,
        /// about 157.6) at 40 pixels per unit; world y is ignored.
        /// </summary>
        public Vector2 World2Map(Vector3 pos)
        {
            Vector3 e = new Vector3(0, data.height, data.distance).normalized;
            Vector2 vec2 = new Vector2
            {
                x = pos.x,
                y = pos.z * e.y,
            };

            return vec2 * pixelPerUnit;

        }

        /// <summary>
        /// Reverses World2Map by dividing map y by the same tilt factor and returns a point on the
        /// y = 0 plane.
        /// </summary>
        public Vector3 Map2World(Vector2 pos)
        {
            Vector3 e = new Vector3(0, data.height, data.distance).normalized;
            Vector3 ret = new Vector3
            {
                x = pos.x,
                y = 0,
                z = pos.y / e.y,
            };

            return ret / pixelPerUnit;
        }

        public Sprite GetMap()
        {
            return mapSprite;
        }

        public MapZoom[] zooms = new MapZoom[1];

        /// <summary>
        /// Returns the zoom of the first entry whose type bits overlap the requested size, or 1
        /// when none does.
        /// </summary>
        float get_zoom(MapSize t)
        {
            var e = zooms.Length;
            for (var i = 0; i < e; i++)
            {
                var z = zooms[i];
                if ( (z.type & t) != 0 )
                    return z.zoom;
            }
            return 1;
        }

        public float GetImageScale(MapSize type)
        {
            return get_zoom(type);
        }

        public float GetCoordiatorScale(MapSize type)
        {
            // Ratio of the map sprite's pixel width to the scene's pixel width, times the zoom;
            // without a sprite it is the zoom alone.
            return (mapSprite? mapSprite.rect.width/sceneSize.x:1) * get_zoom(type);
        }

        /// <summary>
        /// Point where the camera's view axis meets the y = 0 ground plane.
        /// </summary>
        public Vector3 surface
        {
            get
            {
                Vector3 forward = transform.forward;
                Vector3 position = transform.position;
                Ray ray = new Ray(position, forward.normalized);
                new Plane(Vector3.up, 0).Raycast(ray, out float enter);
                return forward.normalized * enter + position;
            }
        }

        public void MoveTo(IMovable tgt)
        {
            if (tgt == null)
                return;
            MoveTo(tgt.position);
        }

        /// <summary>
        /// Jumps straight to the position without easing or shake and does not change _started.
        /// </summary>
        public void MoveTo(Vector3 pos)
        {
            this.focusPosition = pos;
            Vector3 look = pos + data.offset;
            move_camera_to(look);
        }

        public Rect CalcSceneSize()
        {
            Vector3 e = new Vector3(0, data.height, data.distance).normalized;
            Vector3 distortion = Vector3.one;
            distortion.z = e.y;
            return update_scene_size(distortion.z);
        }

        /// <summary>
        /// The most recently assigned follower wins; with none assigned, the scene-wide follow
        /// target is used.
        /// </summary>
        public IMovable currentTarget
        {
            get
            {
                if (_lockList.Count <= 0)
                {
                    return SceneCenter.followTarget;
                }

                return _lockList[_lockList.Count - 1];
            }
        }

        private List<IMovable> _lockList = new List<IMovable>();

        /// <summary>
        /// Ignores a follower already in the list, so assigning it again does not make it the
        /// current target.
        /// </summary>
        public void AssignFollower(IMovable locker)
        {
            if (!_lockList.Contains(locker))
            {
                _lockList.Add(locker);
            }
        }

        public void RemoveFollower(IMovable locker)
        {
            _lockList.Remove(locker);
        }

        public void Add(ICameraViewportModifier m)
        {
        }

        public void Remove(ICameraViewportModifier m)
        {
        }

        public bool isLocked => _lockList.Count > 0;

        /// <summary>
        /// Clears the SceneCenter references only when this instance is the registered controller,
        /// so destroying another camera leaves them alone.
        /// </summary>
        protected void OnDestroy()
        {
            if (this == SceneCenter.camCtrl)
            {
                SceneCenter.camCtrl = null;
                SceneCenter.mainCamera = null;
            }
        }

        [Range(0, 1)] public float shadowIntensity = 0.5f;
        /// <summary>
        /// Scene size in pixels, converted to world units by dividing by pixelPerUnit.
        /// </summary>
        public Vector2 sceneSize = new Vector2(1024f, 1024f);
        public int pixelPerUnit = 40;

        public CameraShaker shaker { get; } = new CameraShaker();

        Transform ICameraControl.transform => transform;
    }
}
