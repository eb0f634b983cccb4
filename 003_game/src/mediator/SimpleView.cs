/*
 * Wraps a GameObject whose behaviour is scripted by a Lua table. Show parents it under the UI
 * group and activates it, and Hide detaches and deactivates it. Init, Show and Hide each call the
 * table's onInit, onShow or onHide if present, passing the table, this view and the object, so go
 * and table must be set first.
 */
using game.ui;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace game.mediator
{
  [LuaCallCSharp]
  public class SimpleView:UIRendererBase
  {
    public GameObject go;
    public LuaTable table;

    protected override Transform renderRoot { get { return go.transform; } }

    public void Show()
    {
      var parent = CanvasManager.uiGroup.transform;
      go.transform.SetParent(parent,false);
      GameObjectUtils.SetActive(go, true);
      if (table.TryGet<string, LuaFunction>("onShow", out var func))
      {
        func.Action(table, this, go);
      }
    }

    public void Hide()
    {
      go.transform.SetParent(null,false);
      GameObjectUtils.SetActive(go, false);
      if (table.TryGet<string, LuaFunction>("onHide", out var func))
      {
        func.Action(table, this, go);
      }
    }
    
    public void Init()
    {
      if (table.TryGet<string, LuaFunction>("onInit", out var func))
      {
        func.Action(table, this, go);
      }
    }
  }
}
