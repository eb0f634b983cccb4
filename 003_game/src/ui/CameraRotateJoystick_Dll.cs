/*
 * Turns pointer drags over a UI rectangle into camera orbit steps. Each drag point is mapped into
 * the rectangle's local space and compared with the previous point. The difference, scaled per
 * axis by sensitive, is sent as yaw and pitch to the scene's current camera control. _press marks
 * whether a baseline point exists, and pointer up, enable and disable clear it so the next drag
 * starts from a fresh baseline instead of jumping.
 */
using game.cam;
using game.manager;
using UnityEngine;
using UnityEngine.EventSystems;
using pure.ui;
namespace game.ui
{
public abstract class CameraRotateJoystick_Dll : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IUIElement
{
    public Vector2 sensitive = new Vector2(1f, 1f);
    
    private ICameraControl _cam;
    
    private bool _press = false;
    private RectTransform _rectTransform;
    private Camera _canvasCamera;
    private bool _cameraInited = false;


    private Vector2 _currentPosition;
    
    
    private Vector2 _prevpos;

    #region Interface

    /// <summary>
    /// Reads the parent canvas's world camera once and caches it for the screen-to-local
    /// conversions.
    /// </summary>
    private void ensure_camera()
    {
        if (!_cameraInited)
        {
            _cameraInited = true;
            var canvas = GetComponentInParent<Canvas>();
            _canvasCamera = canvas.worldCamera;
        }
    }
    protected override void OnEnable()
    {
        _press = false;
        _rectTransform = GetComponent<RectTransform>();
    }

    protected override void OnDisable()
    {
        _press = false;
    }

    #endregion

    void IPointerDownHandler.OnPointerDown(PointerEventData evt)
    {
        return;
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        _press = false;
    }

    void IDragHandler.OnDrag(PointerEventData evt)
    {
        ensure_camera();

        Vector2 localPosition;
        // A point that can't be mapped onto the rectangle drops the press, so the next valid drag
        // re-seeds the baseline.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, evt.position, _canvasCamera, out localPosition))
        {
            _press = false;
            return;
        }


        if (!_press)
        {
            _press = true;
            _prevpos = localPosition;
        }

        _cam = SceneCenter.camCtrl;

        if (_cam == null)
        {
            return;
        }

        // Example: baseline (10,5), new point (14,2) and sensitive (1,1) give deltaYaw 4 and
        // deltaPitch -3.
        var deta = localPosition - _prevpos;

        if (deta == Vector2.zero)
        {
            return;
        }

        _prevpos = localPosition;

        var orbit = new CameraOrbit
        {
            deltaYaw = deta.x * sensitive.x,
            deltaPitch = deta.y * sensitive.y,
        };

        _cam.Rotate(orbit);
    }
}
}
