using System.Collections.Generic;
using UnityEngine;

namespace game.ui
{
    /// <summary>
    /// Icon and text colour of a resource type.
    /// </summary>
    public class CurrencyTheme
    {
        private static readonly Dictionary<int, CurrencyTheme> s_themes = new Dictionary<int, CurrencyTheme>();

        public Sprite sprite;
        public Color color = Color.white;

        public static bool TryGet(int type, out CurrencyTheme theme)
        {
            return s_themes.TryGetValue(type, out theme);
        }
    }
}
