/*
 * Base types for panel settings nodes, all of which are tree nodes. Component settings add the
 * show and hide phases their component reacts to and a factory that builds the component.
 */
using game.mediator.enums;
using game.mediator.interfaces;
using game.scene;
using pure.assetdb;
using pure.database.tree;

namespace game.mediator.setting
{
  public abstract class PanelTreeCore : RuntimeTreeArray<PanelTreeCore>
  {
  }

  public abstract class PanelCompCore : PanelTreeCore
  {
    public ShowHidePhase showPhase;
    public ShowHidePhase hidePhase;
    public abstract IMediatorComponent Create(MediatorCore mediator);
  }
}
