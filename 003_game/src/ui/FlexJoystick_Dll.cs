/*
 * Runs a floating on-screen movement stick for the followed entity. On press, the controller jumps
 * to the touch point, clamped to maxLocateRange around its rest centre. The component then
 * registers in the entity io's heap and switches its parts to their drag alphas. Each drag clamps
 * the stick, turns the arrow, may pull the background along and stores a ground-plane direction in
 * _dir. While pressing, Tick turns _dir into a Move operation aimed at a world point from the
 * camera operator. Release restores the rest layout and sets _releasing, so the next Tick sends
 * one empty Move and unregisters.
 */
using game.ai.entity;
using game.cam;
using game.manager;
using pure.ticker;
using pure.ui;
using pure.utils.debug;
using pure.utils.input;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
/**
 * 摇杆
 */
public abstract class FlexJoystick_Dll : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IUIElement, IJoystick, ITicker
{
    [SerializeField]
    private GameObject _controller;
    
    [SerializeField]
    private GameObject _background;
    
    [SerializeField]
    private GameObject _arrow; //arrow

    [SerializeField]
    private GameObject _stick;

    [Range(0f, 1f)]
    public float arrowAlpha = 0.1f;

    [Range(0f, 1f)]
    public float arrowDragAlpha = 1f;

    [Range(0f, 1f)]
    public float backgroundAlpha = 0.1f;

    [Range(0f, 1f)]
    public float backgroundDragAlpha = 1;

    [Range(0f, 1f)]
    public float stickAlpha = 1f;

    [Range(0f, 1f)]
    public float stickDragAlpha = 1f;

    /// <summary>
    /// Largest distance the controller centre may move from its rest centre on press; maxDragRange
    /// caps the stick's distance from the controller centre.
    /// </summary>
    public float maxLocateRange = 300;
    public float maxDragRange = 280;

    public bool backgroundFlexible;

    [Range(-180f, 180f)]
    public float arrowAngle;

    private RectTransform _ctrlRt;
    private RectTransform _arrowTransform;
    private RectTransform _stickTransform;
    private RectTransform _backgroundTransform;
    /// <summary>
    /// Rest anchored position, written back on release.
    /// </summary>
    private Vector2 _originalPosition;
    private Vector2 _pressPosition;

    /// <summary>
    /// Half the controller size; the code treats anchoredPosition plus this value as the
    /// controller's centre.
    /// </summary>
    private Vector2 _controlSize;

    
    private RectTransform _rectTransform;

    private bool _pressing;
    /// <summary>
    /// Set by release so the next Tick sends a stop operation and unregisters.
    /// </summary>
    private bool _releasing;

    /// <summary>
    /// Drag offset from _center laid onto the XZ plane, unnormalized, so its length grows with drag
    /// distance up to maxDragRange.
    /// </summary>
    private Vector3 _dir;

    /// <summary>
    /// Background centre, in the same centred controller space as stickPos; zeroed on press and
    /// moved only by a flexible background.
    /// </summary>
    private Vector2 _center;

    private IAuxIO _io;


    private Camera _canvasCamera;

    private bool _cameraInited = false;
    
    protected override void Awake()
    {
        base.Awake();
        _ctrlRt = _controller.GetComponent<RectTransform>();

        _originalPosition = _ctrlRt.anchoredPosition;
        _controlSize = _ctrlRt.sizeDelta * 0.5f;

        _rectTransform = GetComponent<RectTransform>();

        _arrowTransform = _arrow ? _arrow.GetComponent<RectTransform>() : null;
        _stickTransform = _stick ? _stick.GetComponent<RectTransform>() : null;
        _backgroundTransform = _background ? _background.GetComponent<RectTransform>() : null;

        set_alpha(_background, backgroundAlpha);
        set_alpha(_arrow, arrowAlpha);
        set_alpha(_stick, stickAlpha);
    }

    protected override void OnEnable()
    {
        // Clearing the flag makes the first press or drag after enabling read the canvas camera
        // again.
        _cameraInited = false;
        base.OnEnable();
    }

    private static IAuxIO get_io()
    {
        return (SceneCenter.followTarget as IModelEntity)?.io;
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData evt)
    {
        if (evt.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        ensure_camera();

        Vector2 localPosition;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, evt.position, _canvasCamera, out localPosition))
        {
            return;
        }


        // With no IModelEntity as follow target, _io stays null: the stick still moves, but Tick
        // sends nothing.
        _io = get_io();

        if (_io != null)
        {
            _io.heap.Add(this);
        }

        _pressPosition = localPosition;

        var restCenter = _originalPosition + _controlSize;
        //将UI的输入限制在我们计算的范围中
        var deta = _pressPosition - restCenter;

        // Example: rest centre (100,100), press (500,100) and maxLocateRange 300 give deta
        // (400,0), so the press point becomes (400,100).
        if (deta.magnitude > maxLocateRange)
        {
            _pressPosition = restCenter + deta.normalized * maxLocateRange;
        }

        if (_ctrlRt)
        {
            // Subtracting half the size puts the controller's centre on the press point.
            _ctrlRt.anchoredPosition = _pressPosition - _controlSize;
        }
        
        _center = Vector2.zero;

        // arrow和stick复位
        if (_arrowTransform)
        {
            _arrowTransform.anchoredPosition = _center;
        }

        set_alpha(_background, backgroundDragAlpha);
        set_alpha(_arrow, arrowDragAlpha);
        set_alpha(_stick, stickDragAlpha);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData evt)
    {
        if (evt.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        release();
    }

    private void release()
    {
        set_alpha(_background, backgroundAlpha);
        set_alpha(_arrow, arrowAlpha);
        set_alpha(_stick, stickAlpha);

        // 摇杆复位
        if (_ctrlRt)
        {
            _ctrlRt.anchoredPosition = _originalPosition;
        }

        if (_stickTransform)
        {
            _stickTransform.anchoredPosition = Vector2.zero;
        }

        if (_backgroundTransform)
        {
            _backgroundTransform.anchoredPosition = Vector2.zero;
        }

        _pressing = false;
        _releasing = true;
    }

    private static void set_alpha(GameObject go, float alpha)
    {
        if (!go)
        {
            return;
        }

        // A zero or negative alpha deactivates the object rather than fading it.
        if (alpha <= 0)
        {
            GameObjectUtils.SetActive(go, false);
            return;
        }

        GameObjectUtils.SetActive(go, true);
        var cg = go.GetComponent<CanvasGroup>();
        if (cg)
        {
            cg.alpha = alpha;
        }

        var image = go.GetComponent<IImage>();
        if (image != null)
        {
            var c = image.color;
            c.a = alpha;
            image.color = c;
        }
    }

    private void update_stick(ref Vector2 stickPos)
    {
        if (!_stickTransform)
        {
            return;
        }
        // Example: stick (300,400) has length 500; with maxDragRange 280 it becomes (168,224).
        if (stickPos.magnitude > maxDragRange)
        {
            stickPos = stickPos.normalized * maxDragRange;
        }

        _stickTransform.anchoredPosition = stickPos;
    }

    private void update_background(Vector2 stickPos)
    {
        if (!backgroundFlexible)
        {
            return;
        }

        if (!_backgroundTransform)
        {
            return;
        }

        // When the stick is farther than half the controller width from _center, the centre is
        // dragged so it trails exactly that radius behind. Example: _center 0, radius 100 and
        // stick (150,0) give a new centre of (50,0).
        var dir = stickPos - _center;

        var radius = _controlSize[0]; 
        if (dir.sqrMagnitude > radius.Sqr())
        {
            dir = dir.normalized * radius;
            _center = stickPos - dir;
            _backgroundTransform.anchoredPosition = _center;
        }
    }

    private void update_arrow(Vector2 position)
    {
        if (!_arrowTransform)
        {
            return;
        }

        // The angle is measured from the controller centre, not from _center, and arrowAngle is
        // added to it.
        var angle = Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg;

        _arrowTransform.localEulerAngles = Vector3.forward * (angle + arrowAngle);
        _arrowTransform.anchoredPosition = _center;
    }

    private void update_direction(Vector2 position)
    {
        var deta = position - _center;

        _dir = new Vector3(deta.x, 0, deta.y);
    }

    void IDragHandler.OnDrag(PointerEventData evt)
    {
        if (!_controller)
        {
            GlobalLogger.Error("controller lost");
            return;
        }

        if (evt.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        ensure_camera();

        _pressing = true;

        Vector2 stickPos;
        // The return value is ignored. The point in controller space is shifted by half the size
        // so (0,0) is the controller centre.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_ctrlRt, evt.position, _canvasCamera, out stickPos);

        stickPos -= _controlSize;
        
        // update_stick clamps stickPos by ref first, so the arrow, background and direction all
        // use the clamped position.
        update_stick(ref stickPos);
        update_arrow(stickPos);
        update_background(stickPos);
        update_direction(stickPos);
    }

    void ITicker.Tick(double now)
    {
        if (_pressing && _io != null)
        {
            var target = _io.entity;
            var cam = _io.cameraOperator;

            // The current camera pose and the drag direction let the camera operator pick the
            // world point the entity should move toward.
            var ctx = new CameraCalcArgs
            {
                camPos = _io.cameraPosition,
                camRotate = _io.cameraRotate,
                offset = _dir,
            };

            var op = new OperationVO
            {
                world = cam.CalcPosition(target, ctx),
                io = IOAction.Hold,
                opcode = OperationCode.Move,
                opsource = OperationSource.UI,
            };
            
            // The operation is written every tick while pressing, so the target is refreshed as
            // the camera or drag changes.
            target.operation.Set(OperationCode.Move, op);
        }

        if (_releasing)
        {
            notify_stop();
        }
    }

    private void notify_stop()
    {
        if (SceneCenter.followTarget is IModelEntity target)
        {
            // The stop is sent to the current follow target, which can differ from the entity
            // registered at press time.
            target.operation.Set(OperationCode.Move, new OperationVO() { opsource = OperationSource.UI, opcode = OperationCode.Move });
        }

        _releasing = false;
        remove_from_io();
    }

    private void remove_from_io()
    {
        if (_io != null)
        {
            _io.heap.Remove(this);
        }

        _io = null;
    }

    private void ensure_camera() {
        if (!_cameraInited)
        {
            _cameraInited = true;
            var canvas = GetComponentInParent<Canvas>();
            _canvasCamera = canvas.worldCamera;
        }
    }

    /// <summary>
    /// Stops at once rather than waiting for a Tick, since a disabled component may not be ticked
    /// again.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        release();
        notify_stop();
        remove_from_io();
    }
    
}
}
