/*
 * Serializable nearby-display settings: a range and a prefab asset name. isActive holds only when
 * a prefab name is set, and visible starts as true.
 */
using System;
using game.mono.range;
using pure.refactor;
using UnityEngine;

namespace game.mono.data
{
  [Serializable]
  public class NearbyData
  {
    public Range_Data range;

    [Asset(typeof(GameObject), "prefab")]
    public string prefab;


    private bool _visible = true;

    public bool isActive => !string.IsNullOrEmpty(prefab);
    public bool visible { get => _visible; set => _visible = value; }
  }
}
