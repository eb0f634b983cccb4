/*
 * Gives a field a title and a color. The color string is converted through Html2Color when the
 * attribute is constructed.
 */
using System;
using UnityEngine;
using pure.utils.color;

namespace pure.refactor
{
    /// <summary>
    /// 输入字符串,Color默认为Black
    /// </summary>
    [AttributeUsage(AttributeTargets.Field )]
    public class TitleAttribute : PropertyAttribute
    {
        public readonly string title;
        /// <summary>
        /// Public and writable after construction, unlike title.
        /// </summary>
        public Color color;
        
        public TitleAttribute(string name, string c= "#0000000")
        {
            title = name;
            color = c.Html2Color();
        }
    }
}
