/*
 * Base for panel components. It stores the owning mediator and the show and hide phases taken from
 * its setting. Every lifecycle hook has an empty default, so subclasses override only what they
 * need.
 */
using System.Collections;
using game.mediator.enums;
using game.mediator;
using game.mediator.interfaces;
using game.mediator.setting;
using pure.ticker;
using XLua;

namespace game.mediator.comp
{
  /// <summary>
  /// panel component base
  /// </summary>
  public abstract class MediatorCompCore : IMediatorComponent
  {
    protected readonly ShowHidePhase showPhase;
    protected readonly ShowHidePhase hidePhase;
    public MediatorCore mediator { get; }

    protected MediatorCompCore(MediatorCore m, PanelCompCore p)
    {
      mediator = m;
      showPhase = p.showPhase;
      hidePhase = p.hidePhase;
    }

    /// <summary>
    /// The default coroutine ends at once.
    /// </summary>
    public virtual IEnumerator Call(LuaTable data)
    {
      yield break;
    }

    /// <summary>
    /// Show and hide hooks receive a phase, and subclasses compare it with showPhase or hidePhase
    /// to act at one point of each transition.
    /// </summary>
    public virtual void OnShow(object obj, object position, ShowHidePhase phase) { }
    public virtual void OnHide(object obj, ShowHidePhase phase) { }
    public virtual void OnInit() { }
    public virtual void OnDestroy() { }
    public virtual void OnPause() { }
    public virtual void OnResume() { }
    public virtual void OnVisibleChange(bool val) { }
    public virtual bool TryReturn() { return false; }
  }
}
