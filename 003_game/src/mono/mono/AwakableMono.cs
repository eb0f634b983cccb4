/*
 * Abstract MonoBehaviour base that makes subclasses implement IAwaker's OnSceneStart hook.
 */
using game.mono.interfaces;
using UnityEngine;

namespace game.mono.mono {
  /// <summary>
  /// 需要场景开始后处理的mono
  /// </summary>
  public abstract class AwakableMono : MonoBehaviour, IAwaker {
    public abstract void OnSceneStart();
  }
}
