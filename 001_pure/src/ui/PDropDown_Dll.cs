/*
 * Drop-down data on a Selectable: option texts, a template and an int change event. The getters
 * walk up from itemText to the item row and then to Content.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Drop-down: template holds Content, which holds the item row that shows itemText.
    /// </summary>
    public abstract class PDropDown_Dll : Selectable
    {
        /// <summary>
        /// A concrete subclass lets Unity serialize the int event.
        /// </summary>
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public RectTransform template;
        public Text captionText;
        public Text itemText;
        public List<ProvideData> options = new List<ProvideData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public RectTransform GetItemRect()
        {
            return itemText.transform.parent as RectTransform;
        }

        public RectTransform GetContent()
        {
            // Builds on GetItemRect, so it also needs itemText to be set.
            return GetItemRect().parent as RectTransform;
        }
    }

    [Serializable]
    public class ProvideData
    {
        public string text;
    }
}
