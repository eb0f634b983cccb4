/*
 * Holds one OperationVO per operation code for an entity, with a lock on the array. It also keeps
 * a bit mask of active slots and the rules that decide whether client or server controls the
 * entity. Writers call Set, which stamps the current frame and switches the entity to manual mode
 * when the value carries an action and an IO flag. Readers use Get or TryGet. Set(IModelEntity)
 * must be called before Set or StartManual, since both reach the entity.
 */
using game.ai.client;
using game.manager;
using game.mono.data;
using pure.ticker;
using pure.utils.debug;
using pure.utils.input;

namespace game.ai.entity
{
    public class OperationCollection
    {
        private static readonly int SIZE = OperationVO.SIZE;
        private readonly OperationVO[]     _vo  = new OperationVO[SIZE];
        public game.ai.client.IAuxServerReceiver receiver;
        public game.ai.client.OperateAuthority   mode = OperateAuthority.Server;
        public TimeVo                            lastOptTime;
        public TimeVo                            time;
        public game.ai.client.AIAutoMode         autoMode;
        public long                              lockFrame;
        public long                              unlockFrame;
        /// <summary>
        /// All 64 bits start set, so every slot reads active until SetSlotActive clears it. C#
        /// masks a long shift count to six bits, so slot 64 maps to bit 0.
        /// </summary>
        private long                             _activeslots = -1;
        
        private IModelEntity       _entity;

        public void SetSlotActive(int slot, bool value) {
            long flag = 1L << slot;
            if (value) _activeslots |= flag;
            else _activeslots     &= ~flag;
        }

        public bool GetSlotActive(int slot) {
            long flag = 1L << slot;
            return (_activeslots & flag) != 0;
        }

        public bool TryGet(int code, out OperationVO vo) {
            // The lock makes the whole value be read at once. TryGet then rejects a slot whose
            // stored code differs from the index, as after Clear(int) for any index but 0, or
            // whose action is 0.
            lock (_vo) vo = _vo[code];
            return vo.code == code && vo.action != 0;
        }

        public bool TryGet(OperationCode opcode, out OperationVO vo) {
            return TryGet((int)opcode, out vo);
        }

        public void Clear(int code) {
            lock (_vo) {
                _vo[code] = default(OperationVO);
            }
        }

        /// <summary>
        /// Unlike Clear(int), this keeps each slot's code equal to its index, so TryGet fails on
        /// these slots only because action is 0.
        /// </summary>
        public void Clear() {
            lock (_vo) {
                for (int i = 0; i < SIZE; i++) {
                    _vo[i] = new OperationVO {
                        code = i
                    };
                }
            }
        }

        public OperationVO Get(int at) {
            lock (_vo) return _vo[at];
        }

        public OperationCollection Set(IModelEntity en) {
            _entity = en;
            return this;
        }

        public void Set(OperationCode code, OperationVO value) {
            lock (_vo) {
                // Codes outside 0 to SIZE - 1 are logged and dropped.
                if ((int)code < 0 || (int)code >= SIZE) {
                    GlobalLogger.Error($"{code} is not support code type");
                    return;
                }

                // The stored frame always comes from time, whatever the caller put there.
                value.frame       = time.frame;
                _vo[(int)code] = value;
                // A value with no action or no IO flag is stored but leaves the entity's mode
                // unchanged.
                if (value.action != 0 && value.io != IOAction.None)
                    StartManual();
            }
        }

        public void StartManual() {
            lastOptTime = time;
            _entity.opMode = OperateMode.Manual;
        }

        /// <summary>
        /// Only the followed entity can be client-controlled. For it, a client leader or ClientMust
        /// gives Client. Auto mode or mode Server gives Server. A dead or inactive entity gives
        /// Server. Otherwise mode itself is returned, which at that point is not Server.
        /// </summary>
        public OperateAuthority GetAuthority() {
            if (_entity == SceneCenter.followTarget) {
                if (_entity.aiLeader == AILeading.ByClient)    return OperateAuthority.Client;
                if (SceneCenter.ClientMust(_entity))         return OperateAuthority.Client;
                if (autoMode == AIAutoMode.Auto || mode == OperateAuthority.Server) return OperateAuthority.Server;
                ActionMode actionMode = _entity.mode;
                if (actionMode == ActionMode.Dead || actionMode == ActionMode.InActivate) return OperateAuthority.Server;
                return mode;
            }

            return OperateAuthority.Server;
        }
    }
}
