/*
 * Moves a transform around a circle of _radius centred on a target point, easing toward the moving
 * circle point with Vector3.SmoothDamp and turning to face its motion. Radius, circle speed and
 * smoothing come from ISteeringSource and IWanderSource components on the same GameObject when
 * present, with defaults otherwise.
 */
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.entity
{
    public class SteeringSeek
    {
        Vector3 _position;
        Vector3 _velocity;
        Vector3 _target;
        double _time;
        float _rotate;
        Transform _transform;
        float _orient;
        float _radius = 1;
        float _circleSpeed = 120;
        float _smooth = 0.5f;
        public SteeringSeek(GameObject go)
        {
            _position = go.transform.position;
            _transform = go.transform;
            fetch_setting();
        }
        private void fetch_setting()
        {
            ISteeringSource source = _transform.GetComponent<ISteeringSource>();
            _smooth = source != null ? source.GetSmooth() : 0.5f;

            IWanderSource wander = _transform.GetComponent<IWanderSource>();
            if (wander != null)
            {
                _radius = wander.GetRadius();
                _circleSpeed = wander.GetCircleSpeed();
            }
        }

        public void Start(Vector3 v)
        {
            _position = v;
            _velocity = Vector3.zero;
            _transform.position = _position;
        }
        public void SetTarget(Vector3 v,float o)
        {
            _target = v;
            _orient = o;
        }
        public void Tick(double now)
        {
            // A smoothing time of zero or less snaps straight to the target. Only this branch uses
            // the orientation passed to SetTarget.
            if (_smooth <= 0)
            {
                _position = _target;
                _transform.position = _position;
                _transform.rotation = Quaternion.Euler(0, _orient, 0);
                return;
            }
            // A stored time of 1 or less counts as unset, so the first tick measures zero elapsed
            // time rather than the whole clock value.
            if(_time<=1)
            {
                _time = now;
            }
            var sec = (float)(now - _time);
            _time = now;
            // The orbit angle grows by elapsed seconds times _circleSpeed. With the default 120, a
            // tick 0.5 seconds after the last adds 60.
            _rotate += sec * _circleSpeed;
            Vector3 v = _target + VectorMath.Rotate(Vector3.forward, _rotate).normalized * _radius;
            Vector3 old = _position;
            _position = Vector3.SmoothDamp(_position, v, ref _velocity, _smooth);
            _transform.position = _position;
            var dir = _position - old;
            // When the position did not change, the previous facing is kept.
            if(dir!=Vector3.zero)
            {
                _transform.rotation = Quaternion.LookRotation(dir.normalized);
            }
        }
    }
}
