/*
 * Entity contract with time data, a serverControl flag, a runtime controller and state changes by
 * name and layer. It also holds IAuxiliary attachments that are added with Attach, removed by
 * instance, type or index, looked up by type, or walked by position with countAttaches and
 * GetAttachAt.
 */
using pure.stateMachine.core;
using pure.stateMachine.machine;
using pure.ticker;
using UnityEngine;

namespace pure.stateMachine
{
    public interface IComplexEntity : IEntity
    {
        TimeVo time { get; set; }

        bool serverControl { get; set; }

        RpxController runtimeController { get; }

        void ChangeState(string tb, int layer, object arg);

        T Attach<T>(T aux) where T : IAuxiliary;

        T Detach<T>(T aux) where T : IAuxiliary;

        void DetachAll<T>() where T : IAuxiliary;

        bool Detach(int at);

        T GetAttach<T>();

        T[] GetAttachs<T>();

        int GetAttackCount<T>();

        void GetAttachs<T>(System.Collections.Generic.IList<T> to);

        int countAttaches { get; }

        IAuxiliary GetAttachAt(int at);
    }
    
}
