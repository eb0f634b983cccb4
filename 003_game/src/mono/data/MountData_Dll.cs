/*
 * Mount actions for an object that must also carry PhysicData_Dll. TryGet returns the first entry
 * whose mode matches, or false with a null result.
 */
using UnityEngine;

namespace game.mono.data
{

  [RequireComponent(typeof(PhysicData_Dll))]
  public abstract class MountData_Dll : MonoBehaviour
  {
    public SourceMount[] actions = new SourceMount[0];
    public float delayOff;

    public bool TryGet(MountAction type, out SourceMount act)
    {
      act = null;
      for (int i = 0; i < actions.Length; i++)
      {
        if (actions[i].mode == type)
        {
          act = actions[i];
          return true;
        }
      }
      return false;
    }
  }
}
