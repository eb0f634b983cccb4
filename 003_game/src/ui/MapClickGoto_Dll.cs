/*
 * Turns map clicks into movement. While enabled it listens to a MapClicker_Dll, and on each click
 * it clears the host's tasks and sends it to the clicked world position. Its IMapControl and
 * ITicker members do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using pure.ui;
using pure.ticker;
using game.cam;
using game.manager;

namespace game.ui
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class MapClickGoto_Dll : UIBehaviour, IMapControl, ITicker
    {
        public MapClicker_Dll clicker;

        void ITicker.Tick(double now)
        { }

        Vector2 IMapControl.offset { set { } }
        float IMapControl.cameraRotate { set { } }

        void IMapControl.OnSceneChange()
        { }

        protected override void OnEnable()
        {
            if (clicker)
                clicker.AddListener(on_click);
        }

        protected override void OnDisable()
        {
            if (clicker)
                clicker.RemoveListener(on_click);
        }

        static void on_click(string n, Vector3 v)
        {
            // Clearing first means only the new goto task is left queued.
            ai.machine.HostTaskManager.ClearTask();
            ai.machine.HostTaskManager.GotoPosition(v);
        }
    }
}
