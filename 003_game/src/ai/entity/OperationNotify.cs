/*
 * Sends the bridge only the operation slots that changed since the previous Flush, keeping its own
 * copy of the last value seen for each slot. The first Flush compares against default values. The
 * reused list is cleared before and after, so no entries carry over between calls.
 */
using System.Collections.Generic;
using game.ai.client;
using game.lua;
using pure.utils.input;

namespace game.ai.entity
{
    internal class OperationNotify
    {
        private readonly OperationVO[] _vo = new OperationVO[SIZE];
        private static readonly int SIZE = OperationVO.SIZE;
        private List<OperationVO> _variants = new List<OperationVO>();

        public void Flush(IModelEntity entity) {
            OperationCollection opera = entity.operation;
            _variants.Clear();
            for (int i = 0; i < SIZE; i++) {
                OperationVO vo = opera.Get(i);
                if (_vo[i] != vo) {
                    _variants.Add(vo);
                    _vo[i] = vo;
                }
            }

            if (_variants.Count > 0) {
                BridgeNotify.NotifyOperation(_variants, entity.aiLeader == AILeading.ByServer);
            }
            _variants.Clear();
        }
    } // class
}
