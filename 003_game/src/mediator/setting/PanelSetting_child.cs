/*
 * Setting nodes for panels that host child panels; each Create builds the matching child container
 * component for a mediator. PanelSetting_Panel.isMain checks the shared PanelSetting_Container
 * base to treat a panel nested under one as not main.
 */
using game.mediator.child;
using game.mediator.interfaces;
using pure.assetdb;

namespace game.mediator.setting
{
  public abstract class PanelSetting_Container : PanelCompCore
  {
  }

  public class PanelSetting_ChildNormal : PanelSetting_Container
  {
    public override IMediatorComponent Create(MediatorCore mediator) { return new ChildGroup(mediator, this); }
  }

  public class PanelSetting_ChildManual : PanelSetting_Container
  {
    public override IMediatorComponent Create(MediatorCore mediator) { return new ChildManual(mediator, this); }
  }

  public class PanelSetting_ChildSelect : PanelSetting_Container
  {
    public string control;
    public int start;

    public override IMediatorComponent Create(MediatorCore mediator) { return new ChildSelector(mediator, this); }
  }

  public class PanelSetting_ChildStack : PanelSetting_Container
  {
    public string control;
    public bool closeAsStackEmpty;
    public bool autoOpenFirstChild;
    public override IMediatorComponent Create(MediatorCore mediator) { return new ChildStack(mediator, this); }
  }


}
