/*
 * Runs a fade coroutine supplied by a subclass, keeping at most one in flight on this component. A
 * new Fade stops the previous fade, and disabling the component stops all coroutines. A stopped
 * fade never reaches code after its current yield, so a callback placed at the end is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace game.ui
{
    public abstract class GridFadeBase : MonoBehaviour
    {
        private Coroutine _process;

        protected abstract IEnumerator DoFade(IDataPane pane, CellFade_Dll.CellInOut inout, System.Action call);


        public void Fade(IDataPane pane, CellFade_Dll.CellInOut inout, System.Action callBack)
        {
            if (_process != null)
                StopCoroutine(_process);

            _process = StartCoroutine(DoFade(pane, inout, callBack));
        }

        protected void OnDisable()
        {
            StopAllCoroutines();
        }
    }
}
