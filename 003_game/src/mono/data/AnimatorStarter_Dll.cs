/*
 * On every enable, it takes the assigned Animator, or else the first one on this object or its
 * children. It then either plays the state named by anim or sets one parameter through
 * AnimatorUtils, depending on actionType. Nothing happens when no Animator is found.
 */
using UnityEngine;
using pure.utils.animation;

namespace game.mono.data
{

  public abstract class AnimatorStarter_Dll : MonoBehaviour
  {

    public Animator animator;

    public AnimatorActionType actionType;
    public string anim = string.Empty;

    public string paramName = string.Empty;
    public AnimatorControllerParameterType paramType = AnimatorControllerParameterType.Bool;
    public float paramValue;


    protected void OnEnable()
    {
      if (!animator)
      {
        animator = this.GetComponentInChildren<Animator>();
      }
      if (animator)
      {
        if (actionType == AnimatorActionType.Play)
        {
          animator.Play(anim);
        }
        else
        {
          AnimatorUtils.SetParameter(animator, paramName, paramType, paramValue);
        }
      }
    }
  }


}
