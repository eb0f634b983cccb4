/*
 * Every frame, sets this object's uniform scale from how far the target sits above it on y.
 * Between range.x and range.y, the scale is linearly interpolated from scalar.x to scalar.y;
 * outside that span, it is clamped to the nearer value.
 */
using UnityEngine;

namespace game.mono.isometric {
public abstract class IsonContentScalar_Dll : MonoBehaviour {
    public Transform target;

    public Vector2 range = new Vector2(20, 50);
    public Vector2 scalar = new Vector2(1, 0.5f);

    private Transform _me;

    protected void Update() {
        if (!target)
            return;
        if (!_me) _me = transform;

        var dir = target.position.y - _me.position.y;

        float s;
        if (dir < range.x) s = scalar.x;
        else if (dir > range.y) s = scalar.y;
        else {
            // With range (20, 50) and scalar (1, 0.5), a height difference of 35 gives delta 0.5
            // and scale 0.75.
            var delta = (dir - range.x) / (range.y - range.x);
            s = Mathf.Lerp(scalar.x, scalar.y, delta);
        }
        _me.localScale = Vector3.one * s;
    }
}
}
