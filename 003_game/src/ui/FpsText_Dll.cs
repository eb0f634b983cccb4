/*
 * Writes the averaged frame rate and the target frame rate into a text every frame, for example
 * "Fps:59.9/60.0". When a clickable is set, it holds a BreakStep lock while enabled, and each
 * click sets BreakStep.nextStep.
 */
using game.mono;
using pure;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    public abstract class FpsText_Dll: UIBehaviour
    {
        public TextBase text;


        public pure.ui.PClickable_Dll click;


        protected override void OnEnable()
        {
            // Lock and Unlock are paired with enable and disable, and happen only when click is
            // set.
            if(click)
            {
                click.AddListener(on_click);
                pure.assetdb.BreakStep.Lock(this);
            }
        }

        protected override void OnDisable()
        {
            if (click)
            {
                click.RemoveListener(on_click);
                pure.assetdb.BreakStep.Unlock(this);
            }
        }

        static void on_click(string n)
        {
            pure.assetdb.BreakStep.nextStep = true;
        }
        protected void Update()
        {
            if (!this.text) return;
            string txt = string.Format("Fps:{0:##.0}/{1:##.0}", pure.ticker.GameTicker.averageFps, Application.targetFrameRate);
            this.text.text = txt;
        }
    }
}
