/*
 * Keeps one shared set of culling components from shown panels. On a deferred rebuild it
 * recomputes which UI layer is the lowest shown and whether the 3D scene stays active. Add and
 * Remove change the pending set and mark the group dirty once. The rebuild sorts a copy of the set
 * by panel depth and walks it from the highest depth down. While the group is hidden through
 * SetVisible, rebuilds are skipped and the dirty flag is kept, so that showing the group again
 * schedules one.
 */
using game.manager;
using game.mediator.comp;
using game.ui;
using pure.database;
using pure.ui;
using pure.utils.memory;
using System.Collections.Generic;
using UnityEngine;

namespace game.mediator
{
  public class MediatorGroup : IUIRebuildElement
  {
    private readonly HashSet<MediatorComp_Culling> _pending = new HashSet<MediatorComp_Culling>();
    private readonly List<MediatorComp_Culling> _culls = new List<MediatorComp_Culling>();
    private static readonly MediatorGroup s_instance = new MediatorGroup();
    private static readonly view_compare s_compare = new view_compare();

    private class view_compare : ArrayObjectComparer<MediatorComp_Culling>
    {
      protected override int CompareUnit(MediatorComp_Culling a, MediatorComp_Culling b)
      {
        // This never returns 0, so equal depths count as greater. After Sort the highest depths
        // sit at the end of the list.
        if (a.depth >= b.depth) { return 1; }
        return -1;
      }
    }

    private bool _sortInvalid;

    public static void Add(MediatorComp_Culling comp)
    {
      s_instance.add_comp(comp);
    }

    public static void Remove(MediatorComp_Culling comp)
    {
      s_instance.remove_comp(comp);
    }

    public static void SetVisible(bool val)
    {
      s_instance.set_visible(val);
    }

    private bool _visible = true;
    
    private static Layer root() { return CanvasManager.uiGroup; }
    
    private void add_comp(MediatorComp_Culling comp)
    {
      if (!_pending.Contains(comp))
      {
        _pending.Add(comp);
        mark_dirty();
      }
    }

    private void remove_comp(MediatorComp_Culling comp)
    {
      if (_pending.Remove(comp))
      {
        mark_dirty();
      }
    }

    private void mark_dirty()
    {
      // Only the first change after a rebuild schedules one; later changes share the same pending
      // flag.
      if (_sortInvalid) { return; }
      _sortInvalid = true;
      // When hidden, the flag stays set and set_visible schedules the rebuild once the group is
      // shown again.
      if(!_visible)return;
      UIRebuilder.MarkDirtyForRebuild(this);
    }

    void IUIRebuildElement.OnRebuild()
    {
      if (!_visible) { return; }
      if (!_sortInvalid) { return; }
      _sortInvalid = false;
      sort_mediator();
      hide_layer();
      show_hide_scene();
    }

    private void set_visible(bool value)
    {
      if(_visible==value)return;
      _visible = value;
      root().SetVisible(value);
      if (_visible && _sortInvalid)
      {
        UIRebuilder.MarkDirtyForRebuild(this);
      }
    }

    #region HideCaster

    private void show_hide_scene()
    {
      // Scanning from the highest depth, any active hideScene panel turns the scene off; with
      // none, the scene is turned back on.
      for (int i = _culls.Count - 1; i >= 0; --i)
      {
        if (_culls[i].hideScene)
        {
          set_scene_active(false);
          return;
        }
      }
      set_scene_active(true);
    }

    private static void set_scene_active(bool val)
    {
      var cam = SceneCenter.mainCamera;
      if (cam) { cam.enabled = val; }
      if (SceneCenter.shadowProjector) { GameObjectUtils.SetActive(SceneCenter.shadowProjector.gameObject, val); }
      if (CanvasManager.sceneGroup != null) { CanvasManager.sceneGroup.enabled = val; }
    }

    #endregion

    #region Sort

    private void hide_layer()
    {
      // Each layer is enabled and its mediator made visible before hideBelow is read, because that
      // flag only counts for an enabled, visible panel. The walk stops at the first hiding panel
      // and passes its layer to UpdateLayer, or null when none hides those below.
      for (int i = _culls.Count - 1; i >= 0; --i)
      {
        var mediator = _culls[i];
        var layer = mediator.layer;
        layer.enabled = true;
        // ReSharper disable once PossibleNullReferenceException
        mediator.mediator.visible = true;
        if (mediator.hideBelow)
        {
          CanvasManager.UpdateLayer(layer);
          return;
        }
      }
      CanvasManager.UpdateLayer(null);
    }

    private void sort_mediator()
    {
      // The list is rebuilt from the set on each rebuild, so its order reflects depths only as of
      // the last rebuild.
      _culls.Clear();
      _culls.AddRange(_pending);
      _culls.Sort(s_compare);
    }

    #endregion
  }
}
