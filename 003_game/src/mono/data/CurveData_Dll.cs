/*
 * Inspector-edited curve settings: a time value plus a colour curve and four float curves (X, Y, Z
 * and alpha). Each curve pairs a min and max with an AnimationCurve. Float ranges default to 0 to
 * 1, and the colour range to black to white.
 */
using System;
using game.ai.entity;
using game.physic;
using UnityEngine;

namespace game.mono.data
{
  public abstract class CurveUnit<T>
  {
    public T min;
    public T max;
    public AnimationCurve curve;
  }

  [Serializable]
  public class CurveFloat : CurveUnit<float>
  {
    public CurveFloat()
    {
      min = 0;
      max = 1;
    }
  }

  [Serializable]
  public class CurveColor : CurveUnit<Color>
  {
    public CurveColor()
    {
      min = Color.black;
      max = Color.white;
    }
  }

  public abstract class CurveData_Dll : MonoBehaviour
  {
    public float time = 0.5f;
    public CurveColor color = new CurveColor();

    public CurveFloat axisX = new CurveFloat();
    public CurveFloat axisY = new CurveFloat();
    public CurveFloat axisZ = new CurveFloat();
    public CurveFloat alpha = new CurveFloat();

  }
}
