/*
 * Holds a component that must be a TreeSource<SceneActRoot>. On first use it checks that component
 * and caches the tree source, its instance id as hash, and its control root. ChangeSource replaces
 * all four at once. hash reads 0 until treeSource or ChangeSource has run.
 */
using System;
using game.ai.scenetree;
using game.mono.ai;
using UnityEngine;

namespace game.mono.data
{
  public class SourceActionCore
  {
    [SerializeField]
    public Component source;

    [NonSerialized]
    private int _hash;
    public int hash => _hash;

    private SceneActRoot _root;
    private TreeSource<SceneActRoot> _treesource;

    public TreeSource<SceneActRoot> treeSource
    {
      get
      {
        if (!_treesource)
        {
          // Throws if source is another component type or a destroyed object.
          if (!(source is TreeSource<SceneActRoot> ts) || !ts)
            throw new Exception("source is not a scene act tree");
          _treesource = ts;
          _hash = _treesource.selfInstanceId;
        }
        return _treesource;
      }
    }

    public SceneActRoot root
    {
      get
      {
        if (_root == null)
        {
          _root = treeSource.GetControl();
        }
        return _root;
      }
    }

    public void ChangeSource(TreeSource<SceneActRoot> src)
    {
      source = src;
      _root = src.GetControl();
      _treesource = src;
      _hash = src.selfInstanceId;
    }
  }
}
