/*
 * Keeps the HUD elements on one UI layer drawn in depth order and drives their tickers. Update
 * does nothing until layer is set. Otherwise it runs the ticker heap for the given time, sorts the
 * shown HUDs by ascending depth and rewrites their sibling indices, so a higher depth ends up
 * later among the siblings. When EntityManager clears, the shown HUDs and tickers are forgotten
 * and the panel's children are removed.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using pure.ticker;
using game.manager;
using UnityEngine;
using pure.utils;
using pure.database;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.ui;
using Object = UnityEngine.Object;

namespace game.ui
{
	static public class HudManager
    {
        private static readonly TickerHeap m_heap = new TickerHeap();
        private static readonly HudDepthComparer s_depth_compare = new HudDepthComparer();
        private static readonly List<IHud> m_renderers = new List<IHud>();

        static public Layer layer { get; set; }

        static public RectTransform panel {
            get {
                if (layer == null) {
                    return null;
                }
                return layer.rect;
            }
        }

        static HudManager()
        {
            EntityManager.ClearCallback += clear;
        }

        static public void Show(IHud hud)
        {
            // Showing the same HUD twice keeps a single entry.
            if (!m_renderers.Contains(hud)) {
                m_renderers.Add(hud);
            }
        }

        static public void Hide(IHud hud)
        {
            m_renderers.Remove(hud);
        }

        static public void AddTicker(ITicker hud)
        {
            m_heap.Add(hud);
        }

        static public void RemoveTicker(ITicker hud)
        {
            m_heap.Remove(hud);
        }

        static public void Update(double time)
        {
            if (layer == null) {
                return;
            }
            
            m_heap.Execute(time);

            // The list is sorted on every update, so depth changes take effect on the next frame.
            // HUDs whose transform is gone are skipped without using up an index, which keeps the
            // indices contiguous from 0.
            m_renderers.Sort(s_depth_compare);
            var idx = 0;
            for (int i = 0; i < m_renderers.Count; i++) {
                var r = m_renderers[i];
                if (r.transform) {
                    r.transform.SetSiblingIndex(idx++);
                }
            }
        }

        static public bool TranslateToCanvas(Vector2 screenPos, out Vector2 pos)
        {
            if (layer == null) {
                pos = Vector2.zero;
                return false;
            }
            // Converts using the layer's camera; with no layer set it returns false and a zero
            // position.
            pos = screenPos.ScreenToUI(panel, layer.camera);
            return true;
        }

        static private void clear()
        {
            m_renderers.Clear();
            m_heap.Clear();
            if (panel) {
                GameObjectUtils.RemoveAllChildren(panel);
            }
        }
        
        class HudDepthComparer : ArrayObjectComparer<IHud>
        {
            protected override int CompareUnit(IHud a, IHud b)
            {
                if (a.depth < b.depth) {
                    return -1;
                }

                return 1;
            }
        }
	}
}
