/*
 * Static registry of game panels keyed by id, filled from a settings tree and used from both C#
 * and Lua to open, close and query panels. ParseRoot walks the root's modules and then their
 * panels, skipping disabled entries. Each panel's mediator is created through MediatorFactory,
 * initialized and registered. Lookups of Temporary panels return a fresh instance built from the
 * registered one's setting. On scene changes, panels flagged for automatic close are hidden or
 * disposed, and panels tied to the new scene are shown, either all at once or one per frame with a
 * wait for each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.mediator.enums;
using game.mediator.setting;
using game.scene;
using JetBrains.Annotations;
using pure.lua;
using pure.utils.debug;
using XLua;
using UnityEngine;
using pure.database.tree;

namespace game.mediator
{
  [LuaCallCSharp]
  [LuaNameSpace]
  public static class PanelManager
  {
    #region Clear

    public static void Clear()
    {
      // Each mediator gets Fin before the map is emptied, and lookups then fail until ParseRoot
      // runs again.
      foreach (var mediator in s_map.Values)
      {
        mediator.Fin();
      }
      s_map.Clear();
    }

    #endregion

    //System Initiate
    public static void ParseRoot(PanelSetting_Root root)
    {
      for (int childIndex = 0; childIndex < root.numChildren; ++childIndex)
      {
        // Only enabled modules are parsed; any child that is not a module is logged and skipped.
        if (root.GetChildAt(childIndex) is PanelSetting_Module one)
        {
          if(!one.enabled)continue;
          parse_module(one);
          continue;
        }

        GlobalLogger.Error("Init Mediator : first level of root children must be module");
      }
    }

    private static void parse_module(PanelSetting_Module module)
    {
      for (int childIndex = 0; childIndex < module.numChildren; ++childIndex)
      {
        if (module.GetChildAt(childIndex) is PanelSetting_Panel panelSetting)
        {
          if(!panelSetting.enabled)continue;
          parse_panel(panelSetting);
          continue;
        }

        GlobalLogger.Error("Init Mediator : first level of module children must be panel");
      }
    }

    private static void parse_panel(PanelSetting_Panel setting)
    {
      var mediator = MediatorFactory.CreateInstance(setting) as GameMediator;
      // A setting whose factory result is not a GameMediator is logged and skipped.
      if (mediator == null)
      {
        GlobalLogger.Error(setting.mediatorName + " is undefine");
        return;
      }
      try
      {
        // If Initialize throws, the mediator is logged and not registered.
        mediator.Initialize(setting);
      }
      catch (Exception e)
      {
        GlobalLogger.Error(mediator.name + " init fail");
        GlobalLogger.Error(e);
        return;
      }

      register(mediator);
    }

    private static void register(GameMediator mediator)
    {
      // The first mediator with an id wins; a later one is reported with both files and left
      // unregistered.
      if (!s_map.TryGetValue(mediator.id, out var target))
      {
        s_map.Add(mediator.id, mediator);
        return;
      }

      GlobalLogger.Error("Panel conflict at ID:" + mediator.id + ", " + target.file + ", " + mediator.file);
    }

    private static readonly Dictionary<string, GameMediator> s_map = new Dictionary<string, GameMediator>();

    #region Open

    [LuaNameSpace]
    public static GameMediator Open(string panelName, object obj = null, object position = null)
    {
      // If the lookup fails, found is null and null is returned without showing anything.
      if (TryGet(panelName, out var found))
      {
        found.Show(obj, position);
        return found;
      }
      return found;
    }

    [BlackList]
    [PublicAPI]
    public static bool TryGet(string name, out GameMediator med)
    {
      if (!s_map.TryGetValue(name, out med))
      {
        GlobalLogger.Error($"PanelManager.Open() {name} not found");
        return false;
      }
      // For Temporary panels the out value is replaced by a new instance, so the caller does not
      // receive the registered one. create_temporary can throw here.
      switch (med.setting.mediatorType)
      {
        case MediatorType.Temporary: 
          med = create_temporary(med);
          break;
      }
      return true;
    }

    private static GameMediator create_temporary(MediatorCore source)
    {
      var mediator = MediatorFactory.CreateInstance(source.setting) as GameMediator;
      if (mediator == null)
      {
        throw new Exception($"{source.name} is not a temperary panel");
      }
      mediator.Initialize(source.setting);
      return mediator;
    }

    #endregion

    [LuaNameSpace]
    public static MediatorCore Close(string panelName, object obj = null)
    {
      if (!s_map.TryGetValue(panelName, out var found)) { return null; }

      // A Lua function passed as obj becomes the hide callback and is called with the panel name,
      // while Hide receives null instead of the function.
      if(obj is LuaFunction func) {
        obj = null;
        found.hideCallback = () => {
          func.Action(panelName);
        };
      }
      found.Hide(obj);
      return found;
    }


    [LuaNameSpace]
    public static MediatorCore GetMediator(string name)
    {
      if (!s_map.TryGetValue(name, out var found)) { return null; }
      return found;
    }

    #region Show level

    [BlackList]
    public static void CloseBySceneType(int sceneType)
    {
      foreach (var kNode in s_map)
      {
        var mediator = kNode.Value;
        if ((mediator.setting.automatic & PanelAutomatic.Close) != 0)
        {
          if (mediator.active)
          {
            mediator.Hide();
          }
          // Panels whose lifeMode is above SceneLife are only hidden here and stay registered
          // undisposed.
          if(mediator.setting.lifeMode>pure.assetdb.AssetLife.SceneLife) continue;
          mediator.Dispose();
        }
      }
    }

    [BlackList]
    public static void OpenBySceneType(int sceneType)
    {
      foreach (var value in s_map.Values)
      {
        // Each panel has its own try, so one failing Show does not stop the others.
        try
        {
          if (!value.IsRelativeToScene(sceneType)) continue;
          value.visible = true;
          value.Show();
        }
        catch (Exception e)
        {
          GlobalLogger.Error(e);
        }
      }
    }

    public static IEnumerator AsyncOpenScenePanel(int sceneType)
    {
      foreach (var med in s_map.Values)
      {
        if (!med.IsRelativeToScene(sceneType)) continue;
        Debug.Log($"begin open {med}");
        // One frame passes before each panel opens, spreading the openings over frames.
        yield return null;
        try
        {
          med.visible = true;
          med.Show();
        }
        catch (Exception e)
        {
          GlobalLogger.Error(e);
          continue;
        }
        // Waits until the panel reports available, for at most 100 seconds of unscaled time, then
        // logs and moves on to the next panel.
        float expire = Time.unscaledTime + 100;
        while (!med.available)
        {
          if (Time.unscaledTime > expire)
          {
            GlobalLogger.Error($"{med} open fail");
            break;
          }
          yield return null;
        }
        Debug.Log($"{med} opened");
      }
    }

    #endregion

    #region Lua call

    [BlackList]
    public static void DoLuaScript(string script)
    {
      LuaManager.luaState.DoString(script);
    }

    /// <summary>
    /// is panel open in this State
    /// </summary>
    /// <param name="name">'panelName' or 'parentName:childName'</param>
    /// <returns></returns>
    /// <exception cref="Exception"> if child not found</exception>
    [LuaNameSpace]
    public static bool IsPanelOpen(string name)
    {
      // Example: 'Bag:Items' looks up Bag in the registry and then its child Items, returning
      // false as soon as any level is missing or inactive.
      var names = name.Split(':');
      MediatorCore ite = null;
      for (int i = 0; i < names.Length; i++)
      {
        if (i == 0)
        {
          ite = GetMediator(names[i]);
        }
        else
        {
          if (ite == null) { throw new Exception($"{name} retriever error"); }
          ite = ite.GetChildByName(names[i]);
        }
        if (ite == null) { return false; }
        if (!ite.active) { return false; }
      }

      return true;
    }
    
    [LuaNameSpace]
    public static void OpenURL(string url)
    {
      // Null or empty URLs are ignored.
      if (string.IsNullOrEmpty(url)) { return; }
      Application.OpenURL(url);
    }
    #endregion
  }
}
