/*
 * Setting nodes for single panel components, each pairing its configuration fields with a Create
 * that passes itself to the matching component. Some components copy fields in their constructors
 * while the auto closer keeps the setting, so later field changes reach only the components that
 * keep it.
 */
using game.mediator.enums;
using game.mediator.comp;
using game.mediator.interfaces;

namespace game.mediator.setting
{
  public class PanelSetting_AutoClose : PanelCompCore
  {
    /// <summary>
    /// The default policy closes on a release outside the panel. Flags can be combined, because the
    /// closer tests each one with a bitwise and.
    /// </summary>
    public ClosePolicy policy = ClosePolicy.CloseAsReleaseOutSide;
    /// <summary>
    /// Names of other panels that suppress closing; null means none.
    /// </summary>
    public string[] exceptions;
    public override IMediatorComponent Create(MediatorCore mediator) { return new MediatorComp_AutoCloser(mediator, this); }
  }

  public class PanelSetting_Duration : PanelCompCore
  {
    /// <summary>
    /// Read once when the component is built, and added to the time of each show.
    /// </summary>
    public float duration;
    public override IMediatorComponent Create(MediatorCore mediator) { return new MediatorComp_Duration(mediator, this); }
  }
  public class PanelSetting_Lua : PanelCompCore
  {
    public string luaFile;
    public override IMediatorComponent Create(MediatorCore mediator) { return new MediatorComp_Lua(mediator, this); }
  }

  public class PanelSetting_OpenToObject : PanelCompCore
  {
    public override IMediatorComponent Create(MediatorCore mediator) { return new MediatorComp_AutoPosition(mediator, this); }
  }

  public class PanelSetting_Cull : PanelCompCore
  {
    /// <summary>
    /// Flag set read by MediatorComp_Culling for hide-below, hide-scene and singleton behaviour.
    /// </summary>
    public PanelCulling mode;
    public override IMediatorComponent Create(MediatorCore mediator)
    {
      return new MediatorComp_Culling(mediator, this);
    }
  }

  public class PanelSetting_TweenScreen : PanelCompCore
  {
    public string clicker;
    public string groupKey;
    public bool begin;
    public override IMediatorComponent Create(MediatorCore mediator)
    {
      return new MediatorComp_TweenScreen(mediator, this);
    }
  }

  public class PanelSetting_AnimationOnly : PanelCompCore
  {
    /// <summary>
    /// Name of a child that holds the Animation; when empty, the panel object itself is used.
    /// </summary>
    public string animation;
    public override IMediatorComponent Create(MediatorCore mediator)
    {
      return new MediatorComp_AnimationOnly(mediator, this);
    }
  }
}
