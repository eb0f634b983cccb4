/*
 * Plays an Animation when the panel shows and hides the panel once playback finishes. When the
 * setting names no animation, the Animation comes from the mediator itself; otherwise it comes
 * from the named child. A missing Animation is logged, and the coroutine then waits through
 * CoroutineTask.Delay(1) before hiding.
 */
using System.Collections;
using game.mediator.enums;
using game.mediator.setting;
using pure.utils.animation;
using pure.utils.debug;
using UnityEngine;
using pure.utils.memory;
using pure.utils.task;

namespace game.mediator.comp
{
  internal class MediatorComp_AnimationOnly : MediatorCompCore
  {
    private readonly Animation _anim;

    internal MediatorComp_AnimationOnly(MediatorCore mediator, PanelSetting_AnimationOnly setting) : base(mediator, setting)
    {
      if (string.IsNullOrEmpty(setting.animation))
      {
        _anim = mediator.GetComponent<Animation>();
      }
      else
      {
        var go = mediator.FindChild(setting.animation);
        _anim = go ? go.GetComponent<Animation>() : null;
      }

      if (!_anim)
      {
        GlobalLogger.Error($"{this} error : {mediator} has not animation {setting.animation}");
      }
    }

    public override void OnShow(object obj, object position, ShowHidePhase phase)
    {
      if (phase != showPhase) { return; }
      CoroutineTask.StartCoroutine(_anim, play_animation(), LifeMode.SceneLife);
    }

    private IEnumerator play_animation()
    {
      // Stepping the enumerator by hand yields one frame per step until playback ends.
      var e = _anim ? _anim.PlayProcess(PlayMode.StopAll) : CoroutineTask.Delay(1);
      while (e.MoveNext()) yield return null;//wait animation
      mediator.Hide();
    }
  }
}
