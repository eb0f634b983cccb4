/*
 * Setting nodes for the module and panel levels of the panel tree. PanelManager accepts modules
 * only directly under the root and panels only directly under modules.
 */
using game.mediator.enums;
using game.scene;

namespace game.mediator.setting
{
  public class PanelSetting_Module : PanelTreeCore
  {
    public string module;
  }

  public class PanelSetting_Panel : PanelTreeCore
  {
    public string mediatorName;
    public MediatorType mediatorType;
    public PanelAutomatic automatic;
    public string layer;
    public SceneType sceneType;
    public pure.assetdb.AssetLife lifeMode;
    /// <summary>
    /// prefab under scene directory
    /// </summary>
    public bool extraPrefab;
    public string prefab;
    /// <summary>
    /// False for Child panels and for any panel whose parent is a container setting.
    /// </summary>
    public bool isMain => mediatorType != MediatorType.Child && !(parent is PanelSetting_Container);
    public bool loadInstant;
    public bool prefabIsRoot;
    public bool disableOnDebuging;
  }
}
