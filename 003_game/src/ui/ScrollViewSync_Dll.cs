/*
 * Each LateUpdate copies the normalized scroll position of the ScrollRect_Dll found under loader
 * onto the one found under follow, so the second view scrolls with the first. Both components are
 * looked up lazily and cached while found. They are forgotten on enable and disable, so they are
 * searched for again afterwards.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using XLua;
using pure;
using pure.utils;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using pure.ui;

namespace game.ui
{
    abstract public class ScrollViewSync_Dll : MonoBehaviour
    {
        public GameObject loader;
        public GameObject follow;

        private ScrollRect_Dll _rleader;
        private ScrollRect_Dll _rfollow;

        protected void OnEnable()
        {
            _rleader = null;
            _rfollow = null;
        }

        protected void OnDisable()
        {
            _rleader = null;
            _rfollow = null;
        }

        protected void LateUpdate()
        {
            if (!_rleader) {
                _rleader = loader? loader.GetComponentInChildren<ScrollRect_Dll>(): null;
            }

            if (!_rfollow) {
                _rfollow = follow? follow.GetComponentInChildren<ScrollRect_Dll>(): null;
            }

            if (!_rleader || !_rfollow || _rleader == null || _rfollow == null) {
                return;
            }
            
            _rfollow.normalizedPosition = _rleader.normalizedPosition;
        }
    }
}
