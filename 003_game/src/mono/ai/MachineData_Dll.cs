/*
 * Decodes a controller from the serialized bytes on first request and keeps it; a null decode
 * result is retried on the next call.
 */
using pure.stateMachine.machine;
using UnityEngine;

namespace game.mono.ai
{
    [DisallowMultipleComponent]
    public abstract class MachineData_Dll : MachineSource
    {
        [HideInInspector] public byte[] data = new byte[0];
        private CpxController _machine;

        public override CpxController GetControl()
        {
            return _machine ?? (_machine = CpxDecoder.DecodeSingle(this.data));
        }
    }
}
