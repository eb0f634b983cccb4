/*
 * Staggers a fade across a pane's rendered cells. Each cell starts after a delay proportional to
 * how far its index is from the lowest visible index. All cell fades are advanced together once
 * per frame until every one finishes, and then the callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using pure.database;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
    [RequireComponent(typeof(IDataPane))]
    public abstract class GridFadeEffect_Dll : GridFadeBase
    {
        public float interval;

        protected override IEnumerator DoFade(IDataPane pane, CellFade_Dll.CellInOut inout, System.Action call)
        {
            ISelectableItem[] items = pane.GetRenderItems();
            // With no cells the callback fires immediately instead of waiting a frame.
            if (items.Length == 0)
            {
                call?.Invoke();
                yield break;
            }

            // head holds the smallest visible cell index, so delays start at zero. For example,
            // with interval 0.1 and indices 12, 13 and 15, the delays are 0, 0.1 and 0.3.
            var head = int.MaxValue;
            for (int i = 0; i < items.Length; i++)
            {
                var c = items[i];
                if (c.index < head)
                    head = c.index;
            }

            using (RecycleListVO<IEnumerator> locker = new RecycleListVO<IEnumerator>())
            {
                List<IEnumerator> temp = locker.list;
                for (int i = 0; i < items.Length; i++)
                {
                    ISelectableItem item = items[i];
                    var delay = (item.index - head) * interval;
                    IEnumerator an = item.Fade(delay, inout);
                    // Each fade is stepped once here so that a null or already-finished enumerator
                    // is never kept. The first step of every fade happens in the same frame Fade
                    // was called.
                    if (an != null && an.MoveNext())
                    {
                        temp.Add(an);
                    }
                }

                while (true)
                {
                    // Finished entries are set to null rather than removed, so indices stay valid
                    // during the pass. The loop ends on the first pass that finds no fade still
                    // running.
                    bool fallback = true;
                    for (int i = 0; i < temp.Count; i++)
                    {
                        IEnumerator e = temp[i];
                        if (e == null) continue;
                        if (e.MoveNext())
                        {
                            fallback = false;
                        }
                        else
                        {
                            temp[i] = null;
                        }
                    }

                    if (fallback) break;
                    yield return null;
                }
            }

            call?.Invoke();
        }
    }
}
