/*
 * Switches a mediator between its enter-screen and exit-screen tweens through a boolean switch
 * shared by key. Components whose settings give the same groupKey share one switch, so flipping it
 * from any of them, by click or Set, plays the matching tween on every member that is currently
 * shown. A component without a groupKey gets a key built from a generated hash and the mediator
 * name, so its switch is its own. Each component subscribes to the switch on show and unsubscribes
 * on hide.
 */
using System.Collections.Generic;
using game.ui;
using pure.ui;
using pure.utils.mathTools;
using game.mediator.setting;
using game.mediator.enums;

namespace game.mediator.comp
{
    /// <summary>
    /// Tween的开关
    /// </summary>
    internal class MediatorComp_TweenScreen : MediatorCompCore
    {

        

        delegate void OnChange(bool val);
        
        /// <summary>
        /// The setter fires onChange only when the value actually changes; assigning the same value
        /// does nothing.
        /// </summary>
        class screen_switch
        {
            private bool _value;
            internal OnChange onChange;
            internal bool value
            {
                set
                {
                    if (_value == value)
                    {
                        return;
                    }

                    _value = value;
                    
                    if (onChange != null)
                    {
                        onChange(value);
                    }
                        
                }
                get { return _value;}
            }

        }
        
        /// <summary>
        /// Static and keyed by name, so every instance with the same key gets the same switch
        /// object.
        /// </summary>
        static readonly Dictionary<string, screen_switch> h_cache = new Dictionary<string, screen_switch>();
        static screen_switch get_switch(string name)
        {
            if (!h_cache.TryGetValue(name, out screen_switch val))
            {
                val = new screen_switch();
                h_cache.Add(name, val);
            }
            return val;
        }
        private readonly screen_switch _switcher;
        private bool _on;

        /// <summary>
        /// 构造
        /// </summary>
        internal MediatorComp_TweenScreen(MediatorCore mediator, PanelSetting_TweenScreen setting) : base(mediator, setting)
        {
            IUIClickable click = string.IsNullOrEmpty(setting.clicker)
                ? null: mediator.GetUI<IUIClickable>(setting.clicker);
            if (click != null)
            {
                click.AddListener(on_click);
            }
            
            string key = setting.groupKey;
            if (string.IsNullOrEmpty(key))
            {
                key = string.Format("{0}__{1}", GUID.GeneratHash64(), mediator.name);
            }

            _switcher = get_switch(key);
            // A new member's begin value overwrites the shared switch. If it differs, onChange
            // already runs turn on the members that are shown.
            _switcher.value = setting.begin;
            // _on mirrors begin, so a first turn with the same value plays no tween.
            _on = setting.begin;
        }

        /// <summary>
        /// 显示时
        /// </summary>
        public override void OnShow(object obj, object position, ShowHidePhase phase)
        {
            if (showPhase != phase)
                return;

            // Turning to the switch's current value brings a reshown panel in line with changes
            // made while it was hidden.
            turn(_switcher.value);
            
            // Removing before adding keeps a single subscription even if OnShow runs twice without
            // a hide.
            _switcher.onChange -= turn;
            _switcher.onChange += turn;
        }

        /// <summary>
        /// 隐藏时
        /// </summary>
        public override void OnHide(object obj, ShowHidePhase phase)
        {
            if (phase != hidePhase)
                return;

            _switcher.onChange -= turn;
        }

        private void on_click(string n)
        {
            var val = !_switcher.value;
            _switcher.value = val;
        }


        void turn(bool value)
        {
            // Example: with _on false and the switch set to true, _on becomes true and ExistScreen
            // plays; a repeated true plays nothing.
            if (_on == value)
            {
                return;
            }
            _on = value;
            var em = _on ? UIAnimation_Dll.Mode.ExistScreen : UIAnimation_Dll.Mode.EnterScreen;
            mediator.PlayTween(em);
        }

        /// <summary>
        /// Goes through the shared switch, so every shown member of the group follows.
        /// </summary>
        public void Set(bool value)
        {
            _switcher.value = value;
        }
    }
}
