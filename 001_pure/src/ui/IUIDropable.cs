/*
 * Drop target contract. It receives a worker and a predicate, answers CanDropTo for DragData, and
 * processes drag data with a DropStatus. It also dispatches string, DragData and DropStatus
 * events.
 */
using System;
using pure.utils.events;
using UnityEngine;

namespace pure.ui
{
    public interface IUIDropable : IEventDispatcher<string, DragData, DropStatus>, ILuaEvent
    {
        GameObject gameObject { get; }

        void SetWorker(DragSystem_Dll val, Predicate<DragData> predict);

        bool CanDropTo(DragData data);

        void ProcessDrag(DragData data, DropStatus st);
    }
}
