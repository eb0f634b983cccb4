/*
 * Text component that exposes its name and transform through explicit IUIElement members.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using pure.ui;
using pure.utils;
using pure.utils.mathTools;

namespace game.ui
{
    abstract public class TextBase : Text, IUIElement
    {
        string IUIElement.name => name;

        Transform IUIElement.transform => transform;
    }
}
