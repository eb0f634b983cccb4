/*
 * On show, passes the show call's position argument to an IAutoPosition found under the panel. The
 * lookup repeats on each show until one is found and then stays cached, and panels without one
 * ignore the position.
 */
using game.ui;
using UnityEngine;
using game.mediator.enums;
using game.mediator.setting;

namespace game.mediator.comp
{
  internal class MediatorComp_AutoPosition : MediatorCompCore
  {
    private IAutoPosition _autoPosition;

    internal MediatorComp_AutoPosition(MediatorCore m, PanelCompCore s) : base(m, s)
    {
    }

    private void ensure_component()
    {
      if (_autoPosition == null) { _autoPosition = mediator.transform.GetComponentInChildren<IAutoPosition>(); }
    }

    public override void OnShow(object obj, object position, ShowHidePhase phase)
    {
      if (phase != showPhase) { return; }
      ensure_component();
      if (_autoPosition == null) { return; }
      _autoPosition.target = position;
    }
  }
}
