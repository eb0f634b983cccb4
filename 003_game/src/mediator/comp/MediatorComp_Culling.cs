/*
 * Reports a panel's depth and culling flags to MediatorGroup, joining the group on show and
 * leaving it on hide. Each flag reads false unless the mediator exists, its layer is enabled, and
 * it is both active and visible, so a hidden panel never hides others or the scene. When a
 * Singleton panel is shown, it calls its layer's CloseAll with its mediator.
 */
using game.ui;
using game.mediator.enums;
using game.mediator.setting;
using game.mediator.interfaces;

namespace game.mediator.comp
{
  public class MediatorComp_Culling: MediatorCompCore
  {
    private readonly PanelCulling _mode;

    public int depth { get { return mediator == null ? -1 : mediator.depth; } }

    public bool hideBelow { get { return active && (_mode & PanelCulling.HideViewBelow) != 0; } }

    /// <summary>
    /// hide whole scene (include 3D models)
    /// </summary>
    public bool hideScene
    {
      get { return active && (_mode & PanelCulling.HideScene) != 0; }
    }

    public bool isSingletone { get { return active && (_mode & PanelCulling.Singleton) != 0; } }

    public Layer layer { get { return mediator?.layer; } }

    private bool active
    {
      get
      {
        return mediator != null
               && mediator.layer.enabled
               && mediator.active
               && mediator.visible;
      }
    }

    internal MediatorComp_Culling(MediatorCore mediator, PanelSetting_Cull setting):base(mediator, setting)
    {
      _mode = setting.mode;
    }

    public override void OnShow(object obj, object position, ShowHidePhase phase)
    {
      if (phase != showPhase) { return; }
      MediatorGroup.Add(this);
      if (isSingletone) { layer.CloseAll(mediator); }
    }

    public override void OnHide(object obj, ShowHidePhase phase)
    {
      if(phase!=hidePhase) { return; }
      MediatorGroup.Remove(this);
    }

  }
}
