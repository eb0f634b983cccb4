/*
 * Keeps a UI element at a constant apparent size by scaling it to the inverse of
 * SceneCenter.cameraDistanceRatio; for example, a ratio of 2 gives scale 0.5.
 */
using UnityEngine;
using pure.ui;
using game.manager;

namespace dl.ui
{
    public class TextScaleByCam : MonoBehaviour, IUIElement
    {
        /// <summary>
        /// Starts at 1, so the scale is left untouched until the ratio first differs from 1.
        /// </summary>
        private float _camRate = 1;
        private Vector3 _scale;
        
        private RectTransform _rect;
        
        void Update()
        {
            if (SceneCenter.cameraDistanceRatio != _camRate)
            {
                _camRate = SceneCenter.cameraDistanceRatio;
                _scale = Vector3.one * (1 / _camRate);
                if (!_rect)
                {
                    _rect = GetComponent<RectTransform>();
                }

                _rect.localScale = _scale;
            }
        }

        string IUIElement.name => name;
        Transform IUIElement.transform => transform;
    }
}
