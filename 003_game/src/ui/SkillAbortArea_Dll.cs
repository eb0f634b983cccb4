/*
 * Turns an invisible UI area into a switch that marks the followed entity's attack as aborting
 * while the pointer is over it. Awake caches the rect and the parent canvas camera. The empty mesh
 * overrides mean nothing is drawn. Raycast filtering defers to the entity's attack collection, so
 * the area only catches pointers when that collection allows it.
 */
using game.ai.entity;
using game.manager;
using pure.utils.input;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

namespace game.ui
{
    public abstract class SkillAbortArea_Dll : Graphic, IPointerEnterHandler, IPointerExitHandler, ICanvasRaycastFilter
    {
        private RectTransform _rectTransform;
        private Camera _canvasCamera;

        protected override void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            var canvas = GetComponentInParent<Canvas>();
            _canvasCamera = canvas.worldCamera;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
        }

        protected override void UpdateGeometry()
        {
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            var en = SceneCenter.followTarget as IModelEntity;
            if (en == null) return false;
            // The boxed result of GetLocationInfo is unboxed to bool; with no followed model
            // entity the area never receives raycasts.
            return (bool) en.attackCollection.GetLocationInfo();
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData evt)
        {
            // Enter only counts if the pointer maps into this rect's plane through the canvas
            // camera; the resulting local point itself is unused.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle
                    (_rectTransform, evt.position, _canvasCamera, out var a)) return;

            var en = SceneCenter.followTarget as IModelEntity;
            if (en == null) return;
            en.attackCollection.aborting = true;
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            var en = SceneCenter.followTarget as IModelEntity;
            if (en == null) return;
            en.attackCollection.aborting = false;
        }
    }
}
