using System;
using System.Collections.Generic;
using pure.utils.debug;
using UnityEngine;

namespace pure.ui
{
    /// <summary>
    /// Runs OnRebuild once for every element marked since the last pass, just before canvases
    /// render; elements marked during a pass wait for the next one.
    /// </summary>
    public static class UIRebuilder
    {
        private static readonly List<IUIRebuildElement> _dirty = new List<IUIRebuildElement>();
        private static bool _hooked;

        public static void MarkDirtyForRebuild(IUIRebuildElement element)
        {
            if (!_hooked)
            {
                _hooked = true;
                Canvas.willRenderCanvases += ForceRebuild;
            }

            if (!_dirty.Contains(element))
                _dirty.Add(element);
        }

        public static void ForceRebuild()
        {
            if (_dirty.Count == 0) return;
            var list = _dirty.ToArray();
            _dirty.Clear();
            foreach (var element in list)
            {
                try
                {
                    element.OnRebuild();
                }
                catch (Exception ex)
                {
                    GlobalLogger.Error(ex);
                }
            }
        }
    }
}
