/*
 * Hides its panel once the configured duration has passed after showing, measured with
 * SystemTime.GetTime. On show it stores a due time and registers with the scene-lifetime
 * main-thread ticker. It checks the due time on each tick and unregisters on hide.
 */
using game.mediator.enums;
using game.mediator.setting;
using pure.ticker;

namespace game.mediator.comp
{
  internal class MediatorComp_Duration : MediatorCompCore, ITicker
  {
    private readonly float _duration;
    private double _duetime;
    private static TickerHeap ticker { get { return GameTicker.mainThreadSceneLife; } }

    internal MediatorComp_Duration(MediatorCore m, PanelSetting_Duration s)
      : base(m,s)
    {
      _duration = s.duration;
    }

    public override void OnShow(object obj, object position, ShowHidePhase phase)
    {
      if(showPhase!=phase){return;}
      _duetime = SystemTime.GetTime() + _duration;
      ticker.Add(this);
    }

    public void Tick(double now)
    {
      // The comparison is strict: with duration 5 shown at time 100, the first tick after 105
      // hides the panel.
      if (now > _duetime)
      {
        mediator.Hide();
      }
    }

    public override void OnHide(object obj, ShowHidePhase phase)
    {
      if(phase!=hidePhase){return;}
      ticker.Remove(this);
    }

  }
}
