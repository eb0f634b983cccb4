/*
 * Drives a button whose click is forwarded through onClick. The button can stay hidden until a
 * separate showClick control is pressed. Clicks are blocked during a cooldown of cd seconds, which
 * counts down in a text label. OnEnable wires both clickables to on_click, which tells them apart
 * by GameObject name, and starts count_down, which sets and clears _cooling. The format string is
 * the localizable content, and Restore replaces it with the translated value.
 */
using System;
using System.Collections;
using pure;
using pure.lang;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
    //exclude_code_macro    game
    public abstract class QuitButton_Dll : UIBehaviour, ILangElement
    {
        #region order1
        [SerializeField]
        private bool _multiLang = true;

        [SerializeField]
        private string _langKey = string.Empty;
        #endregion

        public PClickable_Dll showClick;
        public PClickable_Dll button;
        
        [Range(0f, 30f)] public float cd;
        public PText_Dll text;
        public string format;

        public readonly SimpleEvent onClick = new SimpleEvent();

        private bool _cooling;

        #region ILangElement
        public bool multiLang
        {
            get => _multiLang;

            set { _multiLang = value; }
        }

        public string langContent => format;

        public string langKey
        {
            get => _langKey;

            set { _langKey = value; }
        }

        public void Restore(string val)
        {
            format = val;
        }
        #endregion

        protected override void OnEnable()
        {
            base.OnEnable();

            if (!button)
            {
                GlobalLogger.Error("no click button");
                return;
            }

            // With a showClick control, the button and label start hidden and appear on its first
            // click; without one they are shown at once.
            if (showClick)
            {
                set_visible(false);
                showClick.AddListener(on_click);
            }
            else
            {
                set_visible(true);
            }

            button.AddListener(on_click);

            // The cooldown only runs when a label exists; without text, or with cd at 0, clicks
            // are accepted immediately.
            if (text && cd > 0)
            {
                StartCoroutine(count_down());
            }
        }

        private IEnumerator count_down()
        {
            _cooling = true;
            // Unscaled time keeps the countdown running while the time scale is 0.
            var start = Time.unscaledTime;
            var due = start + cd;
            while (true)
            {
                var now = Time.unscaledTime;
                if (now > due)
                {
                    break;
                }

                var remain = due - now;
                // format needs a {0} slot; remain is rounded to whole seconds, so with cd 5 and
                // 0.3 seconds elapsed, remain is 4.7 and shows as 5.
                text.text = string.Format(format, remain.ToString("F0"));
                yield return null;
            }

            text.text = String.Empty;
            _cooling = false;
        }

        private void set_visible(bool val)
        {
            if (button)
            {
                GameObjectUtils.SetActive(button.gameObject, val);
            }

            if (text)
            {
                GameObjectUtils.SetActive(text.gameObject, val);
            }
        }

        private void on_click(string n)
        {
            // Callers are matched by name, so button and showClick need different names; if they
            // match, the button branch wins.
            if (n == button.name)
            {
                // Clicks during the cooldown are dropped, not queued.
                if (_cooling) return;
                onClick.Invoke();
            }
            else if (showClick && n == showClick.name)
            {
                set_visible(true);
            }
        }

        protected override void OnDisable()
        {
            // Subscribers to onClick are removed on every disable and must subscribe again after
            // the object is re-enabled.
            onClick.RemoveAllListeners();

            if (button)
            {
                button.RemoveListener(on_click);
            }

            if (showClick)
            {
                showClick.RemoveListener(on_click);
            }
        }
    }
}
