/*
 * Setup component for a dropped item. It resolves the item's fire-effect root once and caches it,
 * and it runs a coroutine that flies the entity from source.src to source.dst. GetFx picks a named
 * tree asset, an inline FireFxData_Dll or nothing, according to sourceType. Drop draws per-axis
 * spin, sideways offset and arc height from the entity's random values. It evaluates three
 * AnimationCurves each frame until normalised time passes 1, then snaps to dst and sets the final
 * facing by rotateMode. OnDisable clears the skin-bone effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.firefx;
using game.manager;
using game.mono.ai;
using game.mono.avatar;
using game.mono.range;
using game.physic;
using pure.assetdb;
using pure.refactor;
using pure.utils.fileTools;
using pure.utils.mathTools;
using UnityEngine;
using XLua;

namespace game.mono.data
{
  public abstract class DropData_Dll : MonoBehaviour, IDropCurve
  {

    [BlackList]
    internal readonly SkinBoneEffect effects = new SkinBoneEffect();
    public int rangeProperty = -1;

    public float detectRange = 5;
    public float duration = 30;

    public bool useGravity;
    public bool useCollide;

    [EnumDescriptor]
    public DropPickPolicy policy;

    public float protectDuration;
    public bool autoPick;

    public float assignOrient;

    public Vector2 horizontalRange = new Vector2(0, 3);
    public Vector2 verticalRange = new Vector2(1, 2);
    public Vector2 perpRange = new Vector2(0, 0);

    public float flyDuration = 1;

    [DontExportServer] public AnimationCurve horizotal;
    [DontExportServer] public AnimationCurve vertical;
    [DontExportServer] public AnimationCurve perp;

    public DropFxSourceType sourceType = DropFxSourceType.Asset;
    [Asset("tree")]
    public string fxAsset;
    public FireFxData_Dll fxData;
    private FireFxRoot _fx;
    /// <summary>
    /// This flag lets a null lookup result stay cached, so later calls do not repeat the search.
    /// </summary>
    private bool _fx_checked = false;

    public NearbyData nearbyData;

    public Vector3 rotateSpeed;
    public Vector3 maxRotateSpeed;

    public float autoTimeThreshold = 2f;
    public float autoDistanceThreshold;

    [EnumDescriptor]
    public DropRotateMode rotateMode;

    public FireFxRoot GetFx()
    {
      if (!_fx_checked)
      {
        switch (sourceType)
        {
          case DropFxSourceType.None:
            _fx = null;
            break;
          case DropFxSourceType.Asset:
            if (!string.IsNullOrEmpty(fxAsset))
            {
              // Only the file-name part of fxAsset is used as the tree lookup key.
              var fn = FileTools.GetFileName(fxAsset);
              _fx = TreeFileUtils.TryGet(fn, out FireFxRoot val) ? val : null;
            }
            break;
          case DropFxSourceType.Data:
            _fx = fxData ? fxData.GetControl() : null;
            break;
          default:
            // An unknown sourceType throws before _fx_checked is set, so the next call tries
            // again.
            throw new ArgumentOutOfRangeException();
        }
        _fx_checked = true;
      }
      return _fx;
    }

    [DontExportServer] public GameObject effectPrefab;
    [DontExportServer] public GameObject label;

    protected void OnDisable()
    {
      effects.Clear();
    }

    public IEnumerator Drop(IModelEntity en, IDropData source)
    {
      var src = source.src;
      var dst = source.dst;
      var step = rotateSpeed;
      // Each axis spins per frame by a value drawn between rotateSpeed and maxRotateSpeed. For
      // example, 10 and 30 with a draw of 0.5 give 20.
      for (var i = 0; i < 3; i++)
      {
        step[i] = Mathf.Lerp(step[i], maxRotateSpeed[i], en.nextRandom);
      }
      Vector3 rotate = default;
      if (flyDuration > 0)
      {
        var max = (src - dst).magnitude;
        var dir = (dst - src).normalized;
        var lerp = Mathf.Lerp(perpRange.x, perpRange.y, en.nextRandom);
        // The sideways direction is the 2D perpendicular of the travel direction, converted back
        // to 3D.
        var perpDir = VectorMath.GetPerp(dir.ToVec2()).ToVec3();
        var height = Mathf.Lerp(verticalRange.x, verticalRange.y, en.nextRandom);
        var start = Time.time;
        var invDuration = 1 / flyDuration;
        while (true)
        {
          var now = Time.time;
          // Normalised time is clamped to [0, 1.001]. Once elapsed time exceeds flyDuration, the
          // curves are evaluated at the end for one last frame, and the check below then ends the
          // loop.
          var duration = Math.Max(0, Math.Min((now - start) * invDuration, 1.001f));
          var h = horizotal.Evaluate(duration) * max;
          // Keeps the horizontal travel from passing dst even when the curve value goes above 1.
          if (h > max) h = max;
          var v = vertical.Evaluate(duration) * height;
          var r = perpDir * (perp.Evaluate(duration) * lerp);
          var vec = dir * h + r;
          // The vertical curve replaces y before src is added, so the height is measured from
          // src's y.
          vec.y = v;
          vec += src;
          en.MoveTo(vec);
          transform.eulerAngles = rotate;
          // Spin builds up once per frame rather than per second, so the final angle depends on
          // how many frames the flight took.
          rotate += step;
          if (duration > 1) break;
          yield return null;
        }

      }

      // Runs whether or not there was a flight, so a flyDuration of 0 or less puts the entity at
      // dst at once.
      en.MoveTo(dst);
      this.transform.position = dst;
      float orient;
      switch (rotateMode)
      {
        case DropRotateMode.Random:
          // Random mode keeps the spin built up in flight, which is 0 when there was no flight.
          orient = rotate.y;
          break;
        case DropRotateMode.Assign:
          orient = assignOrient;
          break;
        case DropRotateMode.Thrower:
          var dropper = EntityManager.Find<IModelEntity>(source.dropper);
          // If the dropper is no longer found, the assigned orientation is used instead.
          orient = dropper != null ? dropper.orientation : assignOrient;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      rotate = new Vector3(0, orient, 0);
      transform.eulerAngles = rotate;
      en.orientation = rotate.y;
    }
  }
}
