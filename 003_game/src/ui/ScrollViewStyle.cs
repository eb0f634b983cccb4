/*
 * Serializable scroll-view settings applied to a ScrollRect_Dll. Update copies the behaviour
 * fields onto the scroll rect, and DrawLayout places the viewport and both scrollbars inside the
 * scroll view's rect from bar sizes, placements, spacing and a border. Rects are measured from the
 * top-left corner with y growing downward, which Place turns into top-left anchored RectTransform
 * values.
 */
using System;
using pure.database;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
    [Serializable]
    public class ScrollViewStyle
    {
        /// <summary>
        /// Besides the ScrollRect spacing, DrawLayout subtracts it from the horizontal bar width,
        /// so the default -3 makes the bar 3 units longer.
        /// </summary>
        [SerializeField] public float horizontalSpace = -3;

        [SerializeField] public ScrollRect.ScrollbarVisibility horizontalBarVisibility =
            ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

        [SerializeField] public bool useVertical = true;

        [SerializeField] public float verticalSpace = -3f;

        [SerializeField] public ScrollRect.ScrollbarVisibility verticalBarVisibility =
            ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

        [SerializeField] public Scrollbar.Direction verticalDirection= Scrollbar.Direction.BottomToTop;
        [SerializeField] public ScrollRect.MovementType movementType = ScrollRect.MovementType.Elastic;
        [SerializeField] public float elasticity = 0.1f;
        [SerializeField] public bool inertia = true;
        [SerializeField] public float decelerationRate = 0.135f;
        [SerializeField] public float sensitivity = 1f;

        [SerializeField] public BaseScrollPane.HorizontalBarPlacement horizontalPlacement =
            BaseScrollPane.HorizontalBarPlacement.Bottom;

        [SerializeField]
        public BaseScrollPane.VerticalBarPlacement verticalPlacement = BaseScrollPane.VerticalBarPlacement.Right;

        [SerializeField] public Vector2 stepSize = Vector2.zero;
        [SerializeField] public Vector2 stepSensitivity=Vector2.one;
        [SerializeField] public int maxSteps = 10;
        [SerializeField] public bool restrictToTheBounds = true;
        [SerializeField]
        public bool useHorizontal;
        [SerializeField]
        public Scrollbar.Direction horizontalDirecion;
        internal void Update(ScrollRect_Dll scroll)
        {
            scroll.elasticity = elasticity;
            scroll.inertia = inertia;
            scroll.decelerationRate = decelerationRate;
            scroll.scrollSensitivity = sensitivity;
            
            scroll.movementType = movementType;
        scroll.horizontal = useHorizontal;
        // A used bar keeps Permanent and any other mode becomes AutoHide, so
        // AutoHideAndExpandViewport is not passed on and DrawLayout sizes the viewport instead; an
        // unused bar is set to Permanent.
        scroll.horizontalScrollbarVisibility = useHorizontal?(horizontalBarVisibility== ScrollRect.ScrollbarVisibility.Permanent? ScrollRect.ScrollbarVisibility.Permanent:ScrollRect.ScrollbarVisibility.AutoHide):ScrollRect.ScrollbarVisibility.Permanent;

        scroll.horizontalScrollbarSpacing = horizontalSpace;
        if (scroll.horizontalScrollbar) scroll.horizontalScrollbar.direction=horizontalDirecion;
        scroll.vertical = useVertical;
        scroll.verticalScrollbarVisibility = 
            useVertical ? (verticalBarVisibility== ScrollRect.ScrollbarVisibility.Permanent?ScrollRect.ScrollbarVisibility.Permanent:ScrollRect.ScrollbarVisibility.AutoHide) : ScrollRect.ScrollbarVisibility.Permanent;
        
        scroll.verticalScrollbarSpacing = verticalSpace;
        if(scroll.verticalScrollbar)
        scroll.verticalScrollbar.direction = verticalDirection;
        scroll.stepSize = stepSize;
        scroll.maxSteps = maxSteps;
        scroll.stepSensitivity = stepSensitivity;
       scroll.restrictToTheBounds=restrictToTheBounds;
        }


        /// <summary>
        /// border is read as x left, y top, z right, w bottom.
        /// </summary>
        internal void DrawLayout(ScrollRect_Dll scrollView,RectTransform viewport,Vector4 border)
        {
            if (!scrollView || !viewport) return;
            if (!(scrollView.transform is RectTransform scrollRect)) return;

            Rect scrollViewportRect = scrollRect.rect;
            
            // Zeroing the origin makes every rect below local to the scroll view's top-left
            // corner.
            scrollViewportRect.x = 0;
            scrollViewportRect.y = 0;
            RectTransform horizontalBar=scrollView.horizontalScrollbar?scrollView.horizontalScrollbar.transform as RectTransform:null;
            RectTransform verticalBar=scrollView.verticalScrollbar?scrollView.verticalScrollbar.transform as RectTransform:null;
            // A bar that is turned off or missing counts as zero size in every calculation below.
            Rect horizontalBarRect = useHorizontal&&horizontalBar != null? horizontalBar.rect:Rect.zero;
            Rect verticalBarRect =useVertical&&verticalBar != null? verticalBar.rect:Rect.zero;
            Rect viewportRect = scrollViewportRect;
            if (horizontalBar && useHorizontal)
            {
                // A top bar pushes the viewport down by its height, a bottom bar only shortens it;
                // both cases subtract the top and bottom borders.
                if (horizontalPlacement== BaseScrollPane.HorizontalBarPlacement.Top)
                {
                    viewportRect.y += horizontalBarRect.height+border.y;
                    viewportRect.height -= horizontalBarRect.height + border.y+ border.w;
                }
                else
                {
                    viewportRect.y+=border.y;
                    viewportRect.height -= horizontalBarRect.height+border.y+ border.w;
                }
                    
            }
            else
            {
                viewportRect.y += border.y;
                viewportRect.height -=  border.y+border.w;
            
            }
            // Example: a 200 by 100 view with only a right vertical bar 10 wide and border (2, 3,
            // 4, 5) gives x 2, width 200 - 10 - 2 - 4 = 184, y 3, height 100 - 3 - 5 = 92.
            if (verticalBar &&useVertical)
            {
                if (verticalPlacement == BaseScrollPane.VerticalBarPlacement.Left)
                {
                    viewportRect.x += verticalBarRect.width+border.x;
                    viewportRect.width -= verticalBarRect.width + border.x+border.z;
                    
                }
                else
                {
                    viewportRect.x+=border.x;
                    viewportRect.width -= verticalBarRect.width+border.x+border.z;
                }
                    
            
            }
            else
            {
                viewportRect.x += border.x;
                viewportRect.width -= border.x + border.z;
            
            }
            Place(viewport,viewportRect);
            Rect barRect = scrollViewportRect;
            // In expand-viewport mode the bar span follows the viewport minus the vertical bar
            // width, shifted right by that width for a right bar; otherwise a vertical bar in use
            // insets the span by its width on both sides.
            if (horizontalBarVisibility == ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport)
            {
                barRect.x = viewportRect.x;
                barRect.width = viewportRect.width-verticalBarRect.width;
                if(verticalPlacement==BaseScrollPane.VerticalBarPlacement.Right)barRect.x+=verticalBarRect.width;
            }else if(useVertical&&verticalBar != null)
            {
                barRect.x+=verticalBarRect.width;
                barRect.width-=verticalBarRect.width*2;
            }
            if (verticalBarVisibility == ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport)
            {
                barRect.y = viewportRect.y;
                barRect.height = viewportRect.height - horizontalBarRect.height;
                if(horizontalPlacement==BaseScrollPane.HorizontalBarPlacement.Bottom)barRect.y+=horizontalBarRect.height;
            }else if(useHorizontal&&horizontalBar != null)
            {
                barRect.y+=horizontalBarRect.height;
                barRect.height-=horizontalBarRect.height*2;
            }
            if (useHorizontal && horizontalBar != null)
            {
                // Adds the vertical bar width back and subtracts the spacing, so a negative
                // spacing lengthens the bar.
                float w = barRect.width -horizontalSpace+verticalBarRect.width;
                float x;
               if(useVertical&&verticalBar!=null) {
                   x = verticalPlacement == BaseScrollPane.VerticalBarPlacement.Left
                       ? barRect.x + horizontalSpace
                       : barRect.x - verticalBarRect.width;
               }
               else
               {
                   x = barRect.x;
               }
                // Top placement puts the bar just above barRect, bottom placement just below its
                // bottom edge.
                Place(horizontalBar,
                    horizontalPlacement == BaseScrollPane.HorizontalBarPlacement.Top?
                    new Rect(x, barRect.y - horizontalBarRect.height,
                        w, horizontalBarRect.height):new Rect(x, barRect.yMax,
                        w, horizontalBarRect.height));
            }

            if (useVertical && verticalBar != null)
            {
                float h = barRect.height - verticalSpace + horizontalBarRect.height;
                float y;
                if (useHorizontal&&horizontalBar!=null)
                {
                    y = horizontalPlacement == BaseScrollPane.HorizontalBarPlacement.Top
                        ? barRect.y + verticalSpace
                        : barRect.y - horizontalBarRect.height;
                }
                else
                {
                    y = barRect.y;
                }
                // Left placement puts the bar just left of barRect, right placement at its right
                // edge.
                Place(verticalBar, verticalPlacement== BaseScrollPane.VerticalBarPlacement.Left?
                    new Rect(barRect.x - verticalBarRect.width,
                    y,
                    verticalBarRect.width, h):new Rect(barRect.xMax,
                        y,
                        verticalBarRect.width, h));
            }
            if (scrollView)
            {
                // Lets the ScrollRect re-run its own layout after the manual placement.
                scrollView.SetLayoutHorizontal();
                scrollView.SetLayoutVertical();
            }
        }

        private static void Place(RectTransform transform,Rect rect)
        {
            // A zero rect leaves the transform as it was.
            if(!transform || rect== Rect.zero)return;
            transform.anchorMin=Vector2.up;
            transform.anchorMax=Vector2.up;
            transform.pivot=Vector2.up;
            // With a top-left anchor and pivot, the position is the corner offset from the
            // parent's top-left, with y negated because UI y points up.
            transform.anchoredPosition=new Vector2(rect.x,-rect.y);
            transform.sizeDelta=new Vector2(rect.width,rect.height); 
            
        }

       
       
    }
}
