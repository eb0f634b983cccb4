/*
 * Keeps an ordered registry of 3D canvases and renders them from Canvas.willRenderCanvases, which
 * the static constructor subscribes once. Registering or removing a canvas only marks the order
 * dirty. The next pre-render pass renumbers every canvas by its list position and then renders
 * each one in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace game.ui
{
    
    /// <summary>
    /// keeps registered 3d canvases ordered and renders them before ui canvases render
    /// </summary>
    internal static class Canvas3DManager
    {
        private static readonly List<Canvas3D_Dll> m_canvas = new List<Canvas3D_Dll>();
        private static bool s_order_dirty;

        static Canvas3DManager()
        {
            Canvas.willRenderCanvases += on_ui_render;
        }
        
        private static void sort_canavs()
        {
            if (!s_order_dirty)
                return;

            s_order_dirty = false;
            // Orders are 1-based list positions. Canvases A, B and C get 1, 2 and 3; after A is
            // removed, the next pass gives B 1 and C 2.
            var index = 1;
            
            foreach (var c in m_canvas)
            {
                c.SetOrder(index);
                ++index;
            }
        }
        
        private static void on_ui_render()
        {
            sort_canavs();
            foreach (var cvs in m_canvas)
            {
                cvs.Render();
            }
        }

        internal static void RegisterCanvas(Canvas3D_Dll c)
        {
            if (m_canvas.Contains(c))
                return;

            m_canvas.Add(c);
            s_order_dirty = true;
        }

        internal static void RemoveCanvas(Canvas3D_Dll c)
        {
            if (m_canvas.Remove(c))
                s_order_dirty = true;
        }
    }
}
