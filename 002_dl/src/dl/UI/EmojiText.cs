using game.ui;
using pure.ui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XLua;

namespace dl.UI
{
    /// <summary>
    ///     表情文本
    /// </summary>
    public class EmojiText
    {
    }
}
