/*
 * Clickable map marker for one scene id. It counts as visible once that scene has been entered,
 * and shows currentAnchor while that scene is the current one. Left-button clicks and submits,
 * made while the unit is active and interactive, raise its event with the unit itself.
 */
using System;
using game.ai.entity;
using game.scene;
using pure.database;
using pure.ui;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace game.ui
{
    public abstract class MapUnitDll_Place : MapUnitBase, IPointerClickHandler
    {
        private readonly SimpleEvent<MapUnitDll_Place> _events = new SimpleEvent<MapUnitDll_Place>();
        public int sceneId;
        public bool interactive = true;
        public GameObject currentAnchor;

        public override bool isVisible => SceneManager.HasEnterScene(sceneId);

        protected override void OnEnable()
        {
            base.OnEnable();

            SceneEntity se = SceneManager.current;
            // The anchor is updated only on enable, so it won't follow scene changes while the
            // unit stays enabled. With no current scene the anchor is hidden.
            var vis = se != null && se.placeId == sceneId;
            if (currentAnchor) GameObjectUtils.SetActive(currentAnchor, vis);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Other mouse buttons are ignored here. The interactive check happens in Press.
            if (!IsActive() || eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !interactive) return;
            _events.Invoke(this);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Submit goes through the same active and interactive checks as a click before raising
            // the event.
            if (!IsActive() || !interactive) return;
            Press();
        }

        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(Action<MapUnitDll_Place> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(Action<MapUnitDll_Place> action)
        {
            _events.RemoveListener(action);
        }

        protected override void OnDestroy()
        {
            // Listeners are cleared before the base teardown, so the destroyed unit keeps no
            // handlers.
            RemoveAllListeners();
            base.OnDestroy();
        }
    }
}
