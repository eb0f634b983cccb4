/*
 * Serializable link to a scene act tree. source must be a live TreeSource<SceneActRoot>, and root
 * fetches that tree's control the first time it is read and caches it. Mode is a flag set, so
 * Enter and Exit can be combined.
 */
using System;
using game.ai.scenetree;
using pure.utils.memory;

namespace game.mono.data
{
  [Serializable]
  public class QuickMoveAction
  {
    [Flags]
    public enum Mode
    {
      [System.ComponentModel.Description("进入")]
      Enter = 1,
      [System.ComponentModel.Description("跳出")]
      Exit = 2,
    }

    public UnityEngine.Component source;
    public Mode mode = Mode.Enter;

    private SceneActRoot _root;

    public SceneActRoot root
    {
      get
      {
        if (_root == null)
        {
          // Throws if source is a different component type or a destroyed object. The check runs
          // on every read until a root has been cached.
          if (!(source is game.mono.ai.TreeSource<SceneActRoot> ts) || !ts)
            throw new UnityEngine.UnityException("source is not a scene act tree");
          _root = ts.GetControl();
        }
        return _root;
      }
    }
  }
}
