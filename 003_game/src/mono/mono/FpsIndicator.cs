/*
 * Draws the average frame rate and the target frame rate as a label each GUI pass.
 */
using pure.ticker;
using UnityEngine;

namespace game.mono.mono
{
    public class FpsIndicator : MonoBehaviour
    {
        protected void OnGUI()
        {
            GUILayout.Label($"fps:{GameTicker.averageFps:F1} / {Application.targetFrameRate:F1}");
        }
    }
}
