/*
 * Wraps one UI transform as a layer, resolving at construction its canvas (its own or the nearest
 * parent's), the camera for screen conversions and the event system. A layer tracks its open
 * mediators in insertion order, the last counted as topmost. Adding, removing or enabling reruns
 * update_sorting, which hides everything under the topmost mediator whose culling component sets
 * hideBelow. LayerGroup builds a child Layer for each direct child transform and forwards
 * visibility to them.
 */
using System.Collections.Generic;
using game.mediator;
using game.mediator.comp;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using pure.utils.memory;

namespace game.ui
{
public class Layer
{

    public readonly Transform transform;

    public LayerGroup parent { get; internal set; }

    public readonly EventSystem eventSystem;

    public RectTransform rect { get { return transform as RectTransform; } }

    public readonly bool  isSceneUI;

    public readonly Camera camera;
    
    public readonly string name;

    public readonly Canvas canvas;

    public readonly int index;

    public readonly int depth;

    
    private bool _enabled = true;

    private readonly Canvas _selfCanvas;
    
    /// <summary>
    /// Insertion order matters: update_sorting treats later entries as being on top.
    /// </summary>
    private List <MediatorCore> _openMediators = new List<MediatorCore>() ;

    public Layer(int idx, Transform t, bool scRelated, int d) {
        index = idx;
       
        depth = d;
           
        transform = t;

        _selfCanvas = t.GetComponent<Canvas>();

        canvas = _selfCanvas ? _selfCanvas : t.GetComponentInParent<Canvas>();

        // Screen-space overlay canvases need a null camera for screen-point conversions.
        camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        name = t.name;

        isSceneUI = scRelated;

        eventSystem = t.GetComponentInParent<EventSystem>();
    }

    public Layer(int idx, Transform t, int d) : this(idx, t, false, d) {
        
    }
    
    public bool enabled
    {
        get { return _enabled; }
        set {
            if (enabled == value)
            {
                return;
            }

            _enabled = value;
            if (_selfCanvas)
            {
                _selfCanvas.enabled = value;
            }
            else
            {
                GameObjectUtils.SetActive(this.canvas.gameObject, true);
            }
            
            // Disabling a layer that has no canvas of its own leaves its mediators' visibility
            // untouched.
            if (_enabled || _selfCanvas)
            {
                update_sorting();
            }
        }
    }

    public virtual void SetVisible(bool val)
    {
        if (_selfCanvas)
        {
            _selfCanvas.enabled = val;
        }
    } 
    
    public void AddMediator(MediatorCore med) {
        if (!_openMediators.Contains(med))
        {
            _openMediators.Add(med);
            update_sorting();
        }
    }

    /// <summary>
    /// Example: mediators [A,B,C] where B's culling has hideBelow, with the layer enabled, leave C
    /// and B visible and hide A.
    /// </summary>
    private void update_sorting()
    {
        var e = _enabled;
        for (int i = _openMediators.Count - 1; i >= 0; --i)
        {
            var med = _openMediators[i];

            if (med.visible != e)
            {
                med.visible = e;
            }
            
            if (e)
            {
                var culling = med.GetMediatorComponent<MediatorComp_Culling>();
                if (culling != null)
                {
                    if (culling.hideBelow)
                    {
                        e = false;
                    }
                }
            }
        }
    }
    
    public void RemoveMediator(MediatorCore med) {
        if (_openMediators.Remove(med))
        {
            update_sorting();
        }
    }

    /// <summary>
    /// Hides every mediator except exception, then drops them from the list; the parameterless
    /// overload passes null, which closes all of them.
    /// </summary>
    public void CloseAll(MediatorCore exception) {
        for (int i = 0; i < _openMediators.Count; ++i)
        {
            if (_openMediators[i] != exception)
            {
                _openMediators[i].Hide(null);
            }
        }
        _openMediators.RemoveAll(m => m != exception);
    }

    public int GetChildIndex(MediatorCore med)
    {
        return _openMediators.IndexOf(med);
    }
    
    public void CloseAll() {
        CloseAll(null);
    }
}


public class LayerGroup : Layer
{
    private readonly Layer[] _children;

    public readonly int numChildren;


    public LayerGroup(int id, Transform t, int d, bool scr) : base(id, t, scr, d) {
        _children = new Layer[this.transform.childCount];

        numChildren = _children.Length;

        for (int i = 0; i < this.transform.childCount; ++i) {
            // Example: group depth 3 and child i=1 give depth (2<<16)+3 = 131075; every child gets
            // index 0.
            _children[i] = new Layer(0, this.transform.GetChild(i), ((1 + i) << 16) + this.depth);
        }
    }

    /// <summary>
    /// Only layers that own a Canvas change; other children ignore SetVisible.
    /// </summary>
    public override void SetVisible(bool val)
    {
        base.SetVisible(val);
        foreach (var child in _children)
        {
            child.SetVisible(val);
        }   
    }
    /// <summary>
    /// Returns the first child whose transform name matches, or null if none does.
    /// </summary>
    public Layer GetLayerByName(string layer) {
        foreach (var t in _children) {
            if (t.name == layer) {
                return t;
            }
        }
        return null;
    }

    public Layer GetChildAt(int idx)
    {
        if (idx < 0 || idx >= _children.Length)
        {
            return null;
        }

        return _children[idx];
    }
}
}
