/*
 * Inspector settings for a sensing area. GetAux copies range, circle and angle into a new
 * Aux_Sense that points back to this component as its source.
 */
using game.ai.auxliliary;
using UnityEngine;

namespace game.mono.data
{

  public abstract class HostSenseData_Dll : MonoBehaviour
  {

    public float range = 5;

    public float angle = 45;

    public float circle = 0.1f;

    public SourceScene[] actions = new SourceScene[0];

    public bool singleFocus;

    public Aux_Sense GetAux()
    {
      return new Aux_Sense()
      {
        range = range,
        circle = circle,
        angle = angle,
        source = this,
			};
		}
  }
}
