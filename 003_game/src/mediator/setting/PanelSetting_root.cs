/*
 * Top node of the panel settings tree, holding modules and no fields of its own.
 */
namespace game.mediator.setting
{
  public class PanelSetting_Root : PanelTreeCore
  {
  }
}
