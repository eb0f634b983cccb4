/*
 * Shared UI constants: integer event codes 1 through 6 and an enum of UI widget kinds. The event
 * codes are const ints, so their values are compiled into every caller. Renumbering one only
 * reaches callers once they are rebuilt.
 */
using System.Runtime.Remoting;
using pure.lua;
using pure.utils.dlltools;
using UnityEngine;
using UnityEngine.Serialization;

namespace pure.ui {
    public static class UIEventType {
        public const int Changed = 1;
        public const int Click = 2;
        public const int Drag = 3;
        public const int Drop = 4;
        public const int ListClick = 5;
        public const int Complete = 6;
    }
    /// <summary>
    /// None is declared first, so it has the value 0 and is what a default UIType holds.
    /// </summary>
    public enum UIType {
        None,
        Button,
        TabNavigator,
        Pager,
        Checkbox,
        RadioButton,
        Combobox,
        Slider,
        Bar,
        Star,
        ResourceIcon,
        ResourceField,
        TextInput,
        Label,
        Background,
        ScrollView,
        DataPane,
        TreePane,
        CellSkin,
        Panel,
        RichText,
        Portrait,
        TextArea,
    }

}
