/*
 * Drives the scene camera around a followed target and converts between world and map coordinates
 * for a map sprite. On enable it caches its Camera, applies culling, field of view and near clip
 * from data, and registers itself in SceneCenter and GameTicker; on disable it unregisters only if
 * it is still the registered camera. Each public move, follow, rotate or reset call checks the
 * camera, lets update_action build or swap the strategy for the requested view mode, then
 * delegates to that strategy. The target is the last assigned follower, falling back to
 * SceneCenter.followTarget, and UpdateFollow also applies the averaged offset of the registered
 * viewport modifiers to the projection.
 */
using game.ai.entity;
using game.manager;
using game.physic;
using game.ui;
using pure.ticker;
using pure.utils.mathTools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;

namespace game.cam
{
    public abstract class CameraSetting_Dll : MonoBehaviour, ICameraControl
    {
        /// <summary>
        /// Strategy for one view mode. update_action calls Enter right after creating an instance
        /// and Exit before replacing it, and the outer class forwards each move, follow, rotate and
        /// reset request to it.
        /// </summary>
        private interface IFollowAction
        {
            void Enter( CameraSetting_Dll setting );
            void Exit();
            void Rotate( IMovable t, CameraOrbit rot );
            void MoveTo( IMovable t );
            void MoveTo( Vector3 pos );
            void Follow( IMovable t );
            void Reset( IMovable t );
        }

        /// <summary>
        /// Bird view: keeps the camera at a backward offset from a smoothed look point above the
        /// target, scaled by the scene distance ratio; Rotate and Reset do nothing here.
        /// </summary>
        private class follow_bird : IFollowAction
        {
            private CameraSetting_Dll _setting;
            private CameraData_Dll _data;
            private Transform _transform;
            private Camera _cam;
            private Vector3 _focus;
            /// <summary>
            /// False until the first Follow, which snaps instead of smoothing because there is no
            /// earlier look point to smooth from.
            /// </summary>
            private bool _started;
            /// <summary>
            /// _lookat is the last smoothed look point and _verlocity is the velocity that
            /// SmoothDamp carries between calls.
            /// </summary>
            private Vector3 _lookat, _verlocity;

            public void Enter(CameraSetting_Dll setting)
            {
                _setting = setting;
                _data = _setting.data;
                _transform = setting.transform;
                _cam = setting.GetComponent<Camera>();
            }

            public void Exit()
            {
            }

            public void Rotate(IMovable t, CameraOrbit rot)
            {
            }

            public void Follow(IMovable t)
            {
                if (!_data || !_transform)
                {
                    return;
                }
                if (t == null)
                {
                    return;
                }
                _focus = t.position;

                // While the entity's attack collection has stopCameraLock set, the focus is still
                // recorded but the camera stays where it is.
                if (t is IModelEntity ch &&
                    ch.attackCollection.stopCameraLock)
                {
                    return;
                }

                var offset = _data.offset;
                // This local is the new target look point; the field this._lookat still holds the
                // previous smoothed point that SmoothDamp starts from.
                var _lookat = _focus + offset;
                Vector3 smoothLook;

                if (!_started)
                {
                    smoothLook = _lookat;
                    _started = true;
                }
                else
                {
                    // Elasticity is clamped to 0..1 and used as SmoothDamp's smooth time, so
                    // larger values make the camera trail further behind.
                    var draght = Mathf.Max(0.0f, Mathf.Min(_setting.elaticity, 1.0f));
                    smoothLook = Vector3.SmoothDamp(this._lookat, _lookat, ref _verlocity, draght);
                }
                var ratio = SceneCenter.cameraDistanceRatio;
                // The distance ratio is clamped to 0.5..5; for example, backward (0,10,-10) with
                // ratio 2 puts the camera 20 up and 20 back from the look point.
                if (ratio < 0.5f)
                {
                    ratio = 0.5f;
                }
                else if (ratio > 5.0f)
                {
                    ratio = 5.0f;
                }
                var backoffset = _data.backward * ratio;
                var pos = smoothLook + backoffset;
                _transform.position = pos;
                _transform.LookAt(smoothLook);
                // Stored so the next call smooths from this point.
                this._lookat = smoothLook;

                // Flooring the ratio at 1 lets the far plane grow when zoomed out but never drop
                // below data.farClipPlane; ratio 0.5 gives the base plane and ratio 3 triples it.
                if (ratio < 1)
                {
                    ratio = 1;
                }
                var farClipPlane = _data.farClipPlane * ratio;
                // The far plane is only written when it changes by more than 0.001, which avoids
                // setting it every frame.
                if (Mathf.Abs(farClipPlane - _cam.farClipPlane) > 0.001f)
                {
                    _cam.farClipPlane = farClipPlane;
                }
            }

            public void MoveTo(IMovable t)
            {
                MoveTo(t.position);
            }

            public void Reset( IMovable t )
            {
                return;
            }

            /// <summary>
            /// Jumps without smoothing but updates _lookat, so the next Follow eases from this
            /// point; _started and the velocity are left unchanged.
            /// </summary>
            public void MoveTo(Vector3 pos)
            {
                _lookat = pos + _data.offset;
                _transform.position = _lookat + _data.backward;
            }
        }

        /// <summary>
        /// First-person view: the camera sits at an offset from the entity, turned by the entity's
        /// orientation as yaw and by its own stored pitch. Targets that are not an IModelEntity are
        /// ignored.
        /// </summary>
        private class follow_fps : IFollowAction
        {
            private CameraSetting_Dll _setting;
            /// <summary>
            /// Pitch in degrees, kept here because the entity itself only carries the yaw.
            /// </summary>
            private float _pitch;

            Transform transform
            {
                get { return _setting.transform; }
            }

            CameraData_Dll data
            {
                get { return _setting.data; }
            }

            public void Enter(CameraSetting_Dll setting)
            {
                _setting = setting;
            }

            public void Exit()
            {
            }

            public void Rotate(IMovable t, CameraOrbit rot)
            {
                if (!(t is IModelEntity e))
                {
                    return;
                }

                // Yaw is read from the entity and written back below, so rotating in this mode
                // turns the entity itself.
                var yaw = e.orientation + rot.deltaYaw;
                var pitch = _pitch + rot.deltaPitch;

                // Wraps the angles into roughly ±180 so the signed limits in data apply; for
                // example, orientation 170 plus 20 gives 190, which becomes -170 before clamping.
                if (yaw > 180.0f) yaw -= 360.0f;
                if (yaw < -180.0f) yaw += 360.0f;
                if (pitch > 180.0f) pitch -= 360.0f;
                yaw = Mathf.Clamp(yaw, data.yawLimit.x, data.yawLimit.y);
                pitch = Mathf.Clamp(pitch, data.pitchLimit.x, data.pitchLimit.y);
                e.orientation = yaw;
                _pitch = pitch;
            }

            private void run(IMovable t)
            {
                if (!(t is IModelEntity e))
                {
                    return;
                }
                var yaw = e.orientation;
                // Roll is zero, so the view never tilts sideways.
                transform.rotation = Quaternion.Euler(new Vector3(_pitch, yaw, 0));
                // fpsOffset is passed through Rotate with the yaw before it is added to the entity
                // position.
                transform.position = e.position + data.fpsOffset.Rotate(yaw);
            }

            public void MoveTo(IMovable t)
            {
                run(t);
            }

            /// <summary>
            /// Follow and MoveTo both place the camera at once; this mode does no smoothing.
            /// </summary>
            public void Follow(IMovable t)
            {
                run(t);
            }

            public void Reset(IMovable t)
            {
                return;
            }

            /// <summary>
            /// A bare position does nothing in this mode.
            /// </summary>
            public void MoveTo(Vector3 pos)
            {
                return;
            }
        }

        /// <summary>
        /// Third-person view: orbits a head point above the target at the horizontal distance and
        /// height held in _backward. The offset is capped at tpsMaxDistance and checked against the
        /// navigation scene.
        /// </summary>
        private class follow_tps : IFollowAction
        {
            private CameraSetting_Dll _setting;
            Transform transform
            {
                get { return _setting.transform; }
            }
            CameraData_Dll data
            {
                get { return _setting.data; }
            }
            /// <summary>
            /// x is the horizontal distance behind the head and y the height above it, built from
            /// data.backward as (-z, y); for example, backward (0,3,-6) gives (6,3).
            /// </summary>
            private Vector2 _backward;
            /// <summary>
            /// Head position from the previous call; move_to eases _backward back to the defaults
            /// only when the head has moved.
            /// </summary>
            private Vector3 _prehead = Vector3.zero;

            public void Enter(CameraSetting_Dll setting)
            {
                _setting = setting;
                _backward = new Vector2(-data.backward.z, data.backward.y);
                // Calls Reset with the current target, so the camera is placed as soon as the mode
                // starts, provided that target is an IModelEntity.
                Reset(_setting.currentTarget);
            }

            public void Exit()
            {
            }

            public void Rotate(IMovable t, CameraOrbit rot)
            {
                var angles = transform.rotation.eulerAngles;
                // Euler angles come back in 0..360; mapping values above 180 to negatives lets the
                // signed limits apply, e.g. 350 becomes -10.
                if (angles.x > 180) angles.x -= 360;
                if (angles.y > 180) angles.y -= 360;
                if (angles.z > 180) angles.z -= 360;
                var yaw = angles.y + rot.deltaYaw;
                var pitch = angles.x + rot.deltaPitch;

                yaw = Mathf.Clamp(yaw, data.yawLimit.x, data.yawLimit.y);
                pitch = Mathf.Clamp(pitch, data.pitchLimit.x, data.pitchLimit.y);

                var head = t.position + data.tpsOffset;
                // The current camera-to-head distance is kept, so rotating changes only the
                // direction, not the zoom.
                var distance = (transform.position - head).magnitude;
                // The distance is split by pitch: pitch 30 with distance 10 gives height 5 and a
                // horizontal distance of about 8.66.
                _backward.y = Mathf.Sin(pitch * Mathf.Deg2Rad) * distance;
                _backward.x = Mathf.Cos(pitch * Mathf.Deg2Rad) * distance;
                // A pitch beyond ±90 gives a negative cosine; taking the absolute value keeps the
                // horizontal distance positive.
                if (_backward.x < 0)
                {
                    _backward.x = -_backward.x;
                }
                _prehead = head;

                // A back vector of the horizontal length, passed through Rotate with the yaw, then
                // raised by the height.
                var pos = (Vector3.back * _backward.x).Rotate(yaw);
                pos.y += _backward.y;
                var mag = data.tpsMaxDistance;
                // A longer offset is shortened to tpsMaxDistance along the same direction.
                if (pos.magnitude > mag)
                {
                    pos = pos.normalized * mag;
                }
                var cameraPos = head + pos;

                // If the navigation scene rejects the spot, the camera keeps its old pose for this
                // call.
                if (!fps_limit_position(t, ref cameraPos, head))
                    return;
                transform.position = cameraPos;
                transform.LookAt(head);
            }

            public void MoveTo(IMovable t)
            {
                move_to(t, false);
            }

            public void Follow(IMovable t)
            {
                move_to(t, true);
            }

            public void Reset(IMovable t)
            {
                if (!(t is IModelEntity e))
                {
                    return;
                }
                // Same placement as Rotate, but the yaw is the entity's orientation and _backward
                // is used as stored.
                var head = t.position + data.tpsOffset;
                if (_backward.x < 0)
                {
                    _backward.x = -_backward.x;
                }
                _prehead = head;

                var pos = (Vector3.back * _backward.x).Rotate(e.orientation);
                pos.y += _backward.y;
                var mag = data.tpsMaxDistance;
                if (pos.magnitude > mag)
                {
                    pos = pos.normalized * mag;
                }
                var cameraPos = head + pos;

                if (!fps_limit_position(t, ref cameraPos, head))
                    return;
                transform.position = cameraPos;
                transform.LookAt(head);
            }

            public void MoveTo(Vector3 pos)
            {
            }

            /// <summary>
            /// Keeps the camera's current bearing around the target and rebuilds the offset from
            /// _backward; tween chooses eased placement (Follow) or instant placement (MoveTo).
            /// </summary>
            private void move_to(IMovable t, bool tween)
            {
                var head = t.position + data.tpsOffset;
                var changed = _prehead != head;
                _prehead = head;
                // Only while the head moves does _backward drift toward data.backward by
                // restoreElaticity per call; for example, (8.66,5) toward (6,3) at 0.1 gives about
                // (8.39,4.8). A target standing still keeps the orbit set by Rotate.
                if (changed)
                {
                    var backward = new Vector2(-data.backward.z, data.backward.y);
                    _backward = Vector2.Lerp(_backward, backward, data.restoreElaticity);
                }

                var pos = transform.position - t.position;
                // The bearing comes from the camera-minus-target vector, passed through
                // ToVec2().ToVec3() and normalized, then scaled by the stored horizontal distance.
                var offset = pos.ToVec2().ToVec3().normalized * _backward.x;
                offset.y += _backward.y;
                var mag = data.tpsMaxDistance;
                if (offset.magnitude > mag)
                {
                    offset = offset.normalized * mag;
                }
                var cameraPos = head + offset;
                if (!fps_limit_position(t, ref cameraPos, head))
                    return;
                // Easing happens after the limit check, so the camera moves part of the way toward
                // an accepted spot; elasticity 0.2 covers a fifth of the gap per call.
                if (tween)
                {
                    cameraPos = Vector3.Lerp(transform.position, cameraPos, data.elaticity);
                }
                transform.position = cameraPos;
                transform.LookAt(head);
            }

            /// <summary>
            /// Returns whether the camera may move to pos, possibly adjusting it. Without an entity
            /// or a navigation scene it only keeps pos at or above y = 0 and accepts; otherwise the
            /// scene's FindCameraPosition decides and may change pos in place.
            /// </summary>
            private static bool fps_limit_position(IMovable e, ref Vector3 pos, Vector3 look)
            {
                var ce = e as IModelEntity;

                if (ce == null)
                {
                    if (pos.y < 0)
                        pos.y = 0;
                    return true;
                }

                var hm = ce.navScene;
                if (hm == null)
                {
                    if (pos.y < 0)
                        pos.y = 0;
                    return true;
                }
                return hm.FindCameraPosition(ref pos, look);
            }
        }

        /// <summary>
        /// Settings read by every strategy; OnEnable reads data.elaticity, so data must be assigned
        /// before the component is enabled.
        /// </summary>
        public CameraData_Dll data;
        private Camera _cam;
        public Sprite mapSprite;
        /// <summary>
        /// World units per map unit, used by World2Map and Map2World.
        /// </summary>
        public float pixelPerUnit = 0.5f;
        [Range(0.5f, 5.0f)]
        public float scale = 1.0f;
        public Vector2 viewportOffset;
        /// <summary>
        /// Searched in order by get_zoom; the first entry whose type flags overlap the requested
        /// size wins.
        /// </summary>
        public MapZoom[] zooms = new MapZoom[1];

        private IFollowAction _action;
        /// <summary>
        /// _cmode is the mode the current _action was built for; _vmode is the requested mode, and
        /// update_action rebuilds the strategy when they differ.
        /// </summary>
        private CameraViewMode _cmode;
        [SerializeField]
        private CameraViewMode _vmode = CameraViewMode.TPS;

        /// <summary>
        /// A set, so adding the same modifier twice gives it no extra weight in the average.
        /// </summary>
        readonly HashSet<ICameraViewportModifier> _modifiers = new HashSet<ICameraViewportModifier>();
        /// <summary>
        /// Follow targets in assignment order; the last one is the camera's target.
        /// </summary>
        private List<IMovable> _follows = new List<IMovable>();
        public IMovable currentTarget
        {
            get
            {
                // With no assigned followers the scene's global follow target is used, and it may
                // be null; UpdateFollow, Rotate and ResetRotate return early in that case.
                if (_follows.Count <= 0)
                {
                    return SceneCenter.followTarget;
                }
                return _follows[_follows.Count - 1];
            }
        }
        Vector3 ICameraControl.position { get { return transform.position; } }
        Quaternion ICameraControl.rotation { get { return transform.rotation; } }
        Transform ICameraControl.transform { get { return transform; } }
        void ICameraControl.RemoveFollower(IMovable locker)
        {
            _follows.Remove(locker);
        }
        void ICameraControl.Add(ICameraViewportModifier m)
        {
            _modifiers.Add(m);
        }
        void ICameraControl.Remove(ICameraViewportModifier m)
        {
            _modifiers.Remove(m);
        }
        /// <summary>
        /// Averages the modifier offsets, e.g. (1,0) and (0,2) give (0.5,1); with no modifiers it
        /// returns zero, which also avoids dividing by zero.
        /// </summary>
        Vector2 calc_viewport()
        {
            if( _modifiers.Count == 0 )
            {
                return Vector2.zero;
            }
            var v = new Vector2();
            foreach( var i in _modifiers )
            {
                v += i.offset;
            }
            return v / _modifiers.Count;
        }
        void ICameraControl.AssignFollower(IMovable locker)
        {
            // A follower already in the list keeps its old place, so assigning it again does not
            // make it the target.
            if (!_follows.Contains(locker))
            {
                _follows.Add(locker);
            }
        }
        bool ICameraControl.isLocked { get { return _follows.Count > 0; } }
        public Vector3 focusPosition
        {
            get { return currentTarget.position; }
        }

        public Vector3 surface
        {
            get
            {
                // Finds where the camera's forward ray meets the ground plane y = 0. For a ray
                // parallel to the plane, Raycast sets the distance to 0 and the camera position is
                // returned; for a plane behind the camera the distance is negative, so the point
                // lies behind.
                var forward = transform.forward;
                var orisurface = transform.position;
                var ray = new Ray(orisurface, forward.normalized);
                var plane = new Plane(Vector3.up, 0);
                float distance;
                plane.Raycast(ray, out distance);
                return forward.normalized * distance + orisurface;
            }
        }

        /// <summary>
        /// 频繁操作，保留一个模块。
        /// </summary>
        public CameraShaker shaker { get; } = new CameraShaker();

        /// <summary>
        /// Clears the ignoreLayers bits from the culling mask, so a mask of -1 with layer 8 ignored
        /// renders every layer except 8, then applies field of view and near clip. The far clip is
        /// set per call by bird view instead.
        /// </summary>
        void copy_setting()
        {
            var culling = _cam.cullingMask;
            var off = data.ignoreLayers;
            culling &= ~off;
            _cam.cullingMask = culling;
            _cam.fieldOfView = data.fov;
            _cam.nearClipPlane = data.nearClipPlane;
        }

        protected void Awake()
        {
        }

        protected void OnEnable()
        {
            // _cam is set here, and each public camera call returns early while it is missing, so
            // nothing moves before the first enable.
            _cam = GetComponent<Camera>();
            // Runtime elaticity starts from data and is what bird view reads; third-person easing
            // reads data.elaticity directly.
            elaticity = data.elaticity;
            copy_setting();

            SceneCenter.camCtrl = this;
            SceneCenter.mainCamera = _cam;
            GameTicker.mainCamera = _cam;

            // Forces the MainCamera tag so that Unity's Camera.main finds this camera.
            if (tag != "MainCamera")
            {
                tag = "MainCamera";
            }
        }

        protected void OnDisable()
        {
            // Only clears registrations that still point at this instance, so a camera enabled
            // after this one stays registered.
            if (SceneCenter.camCtrl == this)
            {
                SceneCenter.camCtrl = null;
                SceneCenter.mainCamera = null;
            }
            if (GameTicker.mainCamera == _cam)
            {
                GameTicker.mainCamera = null;
            }
        }

        public float elaticity { get; set; }

        public float rawOrthsize { get; set; }

        /// <summary>
        /// Divides ground x and z by pixelPerUnit and subtracts the sprite padding; for example,
        /// (10,0,20) with 0.5 and padding (2,3) gives (18,37).
        /// </summary>
        public Vector2 World2Map(Vector3 pos)
        {
            var vdr = new Vector2 { x = pos.x, y = pos.z };
            vdr /= pixelPerUnit;
            if (mapSprite)
            {
                var pad = DataUtility.GetPadding(mapSprite);
                vdr.x -= pad.x;
                vdr.y -= pad.y;
            }
            return vdr;
        }

        /// <summary>
        /// Inverse of World2Map: adds the padding back and multiplies by pixelPerUnit, so (18,37)
        /// returns to x 10, z 20. Height stays 0 unless the follow target's navigation scene has a
        /// height map; then pos is replaced by GetSurface(pos).
        /// </summary>
        public Vector3 Map2World(Vector2 screen)
        {
            if (mapSprite)
            {
                var pad = DataUtility.GetPadding(mapSprite);
                screen.x += pad.x;
                screen.y += pad.y;
            }

            var pos = new Vector3 { x = screen.x * pixelPerUnit, z = screen.y * pixelPerUnit };
            var ce = SceneCenter.followTarget as IModelEntity;
            if (ce != null && ce.navScene != null && ce.navScene.HeightMap())
            {
                pos = ce.navScene.GetSurface(pos);
            }
            return pos;
        }

        public Sprite GetMap()
        {
            return mapSprite;
        }

        /// <summary>
        /// Returns 1 when no entry matches, so a missing zoom leaves the scale unchanged.
        /// </summary>
        float get_zoom(MapSize t)
        {
            for(int i = 0; i < zooms.Length; ++i)
            {
                var z = zooms[i];
                if ((z.type & t) == 0)
                {
                    continue;
                }
                return z.zoom;
            }
            return 1.0f;
        }

        public float GetImageScale(MapSize type)
        {
            return get_zoom(type);
        }

        /// <summary>
        /// Gives the same value as GetImageScale.
        /// </summary>
        public float GetCoordiatorScale(MapSize type)
        {
            return 1.0f * get_zoom(type);
        }

        CameraViewMode ICameraControl.viewMode
        {
            get { return _vmode; }
            set { _vmode = value; }
        }

        /// <summary>
        /// Builds a strategy on first use or when the requested mode has changed: the old strategy
        /// gets Exit and the new one Enter. An unlisted mode throws ArgumentOutOfRangeException.
        /// </summary>
        void update_action()
        {
            if (_cmode != _vmode || _action == null)
            {
                if (_action != null)
                {
                    _action.Exit();
                }
                _cmode = _vmode;
                switch (_vmode)
                {
                    case CameraViewMode.BIRD:
                        _action = new follow_bird();
                        break;
                    case CameraViewMode.TPS:
                        _action = new follow_tps();
                        break;
                    case CameraViewMode.FPS:
                        _action = new follow_fps();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                _action.Enter(this);
            }
        }
        /// <summary>
        /// Places the camera on a target at once; bird and third-person views ease only in
        /// UpdateFollow.
        /// </summary>
        public void MoveTo(IMovable t)
        {
            if (!_cam)
            {
                return;
            }
            update_action();
            if (_action == null)
            {
                return;
            }
            _action.MoveTo(t);
        }
        /// <summary>
        /// Only bird view acts on a bare position; the other modes ignore it.
        /// </summary>
        public void MoveTo(Vector3 pos)
        {
            if (!_cam)
            {
                return;
            }
            update_action();
            if(_action == null)
            {
                return;
            }
            _action.MoveTo(pos);
        }
        /// <summary>
        /// Runs the strategy's follow step, then stores the averaged modifier offset in
        /// viewportOffset and passes it negated to Perspective_LH.Offset for the projection.
        /// </summary>
        public void UpdateFollow()
        {
            if (!_cam)
            {
                return;
            }
            var t = currentTarget;
            if (t == null)
            {
                return;
            }
            update_action();
            if (_action == null)
            {
                return;
            }
            _action.Follow(t);
            viewportOffset = calc_viewport();
            Perspective_LH.Offset(_cam, -viewportOffset);
        }
        /// <summary>
        /// Passes orbit deltas to the strategy: first-person turns the entity, third-person orbits
        /// the camera, and bird view ignores them.
        /// </summary>
        public void Rotate(CameraOrbit rot)
        {
            if (!_cam)
            {
                return;
            }
            var t = currentTarget;
            if (t == null)
            {
                return;
            }
            update_action();
            if (_action == null)
            {
                return;
            }
            _action.Rotate( t, rot );
        }
        /// <summary>
        /// Third-person view re-places the camera from the entity's orientation; the other modes do
        /// nothing.
        /// </summary>
        public void ResetRotate()
        {
            if (!_cam)
            {
                return;
            }
            var t = currentTarget;
            if (t == null)
            {
                return;
            }
            update_action();
            if (_action == null)
            {
                return;
            }
            _action.Reset(t);
        }
    }
}
