/*
 * Groups UI effect components so they can be started together and polled for completion. Play
 * turns on each effect's GameObject before starting the effect. The done property reports true
 * only once no listed effect is still playing.
 */
using System;
using pure.refactor;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ui
{
    public abstract class CellFade_Dll : MonoBehaviour
    {
        /// <summary>
        /// Entries that don't implement IUIEffect are skipped by both Play and done. An empty array
        /// makes done true at once.
        /// </summary>
        [TypeLimite(typeof(Component), typeof(IUIEffect))] public Component[] compList = new Component[0];

        public bool done
        {
            get
            {
                for (int i = 0; i < compList.Length; i++)
                {
                    if (compList[i] is IUIEffect effect && effect.playing) return false;
                }

                return true;
            }
        }

        public void Play()
        {
            for (int i = 0; i < compList.Length; i++)
            {
                if (compList[i] is IUIEffect effect)
                {
                    GameObjectUtils.SetActive(compList[i].gameObject, true);
                    effect.Play();
                }
            }
        }

        public enum CellInOut
        {
            In,
            Out
        }
    }
}
