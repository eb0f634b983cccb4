/*
 * Invisible UI graphic that accepts every raycast over its rect and reports left-button presses
 * through the events callback: true on pointer down, false on pointer up. Presses are ignored
 * while the component is inactive or when no callback is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.mediator.blocker
{
    /// <summary>
    /// 点击块
    /// </summary>
    class ViewBlocker : Graphic, ICanvasRaycastFilter, IPointerDownHandler, IPointerUpHandler
    {
        internal Action<bool> events;

        /// <summary>
        /// The mesh is left empty so nothing is drawn. Because the class is still a Graphic, the UI
        /// raycaster can hit it.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
        }


        protected override void UpdateGeometry()
        {

        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            // Returning true for every point makes the whole rect a hit area.
            return true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive() || eventData.button != PointerEventData.InputButton.Left)
                return;

            if (events != null)
            {
                events(true);
            }
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsActive() || eventData.button != PointerEventData.InputButton.Left)
                return;
            if (events != null)
            {
                events(false);
            }
        }
    }
}
