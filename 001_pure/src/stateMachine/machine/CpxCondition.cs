/*
 * Builds condition trees from binary data and evaluates them for their owning transition. Each
 * child is linked to its parent and given the same transition before its own bytes are read, so
 * the whole subtree shares that transition. When a replacement is enabled, IsValidate calls the
 * Lua function isValidateNow from the module named in replaceLua, which is loaded lazily once per
 * instance. Otherwise it uses the subclass's CheckValidate.
 */
using System.Collections.Generic;
using pure.database.tree;
using pure.lua;
using pure.refactor.serialize;
using pure.utils.debug;
using pure.utils.memory;
using XLua;

namespace pure.stateMachine.machine
{
    public abstract class CpxCondition : CpxCore
    {
        private static readonly CpxCondition[] NoChildren = new CpxCondition[0];

        //如果是默认条件，可以在行为树中动态替换
        public bool useReplace = false;
        public string replaceLua = null;
        //所属变迁
        public CpxTransition transiton;

        //子条件
        protected internal CpxCondition[] children { get; private set; }
        //嫁接条件
        protected internal CpxCondition parent { get; private set; }
        
        
        internal void ReadByte(int code, IByteReader bytes, IList<string> stringPool, string file)
        {
            this.srcFile = file;
            this.uuid = bytes.ReadLong();
            CpxMachineFactory.Read(this, code, bytes, stringPool);
            // Children follow the factory-read fields in the byte layout, and OnRead runs after
            // the whole subtree is loaded.
            read_children(ref bytes, stringPool);
            OnRead();
        }

        private void read_children(ref IByteReader bytes, IList<string> stringPool)
        {
            if (bytes.byteAvailable <= 0)
                return;

            var size = bytes.ReadInt();
            if (size == 0)
            {
                // A zero count shares one static empty array across all instances.
                children = NoChildren;
            }
            else
            {
                children = new CpxCondition[size];
                var hasLost = false;
                for (int i = 0, c = children.Length; i < c; ++i)
                {
                    var child = bytes.ReadChild();
                    var childCode = child.ReadInt();
                    var childCond = CpxMachineFactory.GetCondition(childCode);
                    if (childCond == null)
                    {
                        GlobalLogger.Error($"condition lost {CpxMachineFactory.GetName(childCode)}");
                        hasLost = true;
                        continue;
                    }

                    // Both links are set before ReadByte, so grandchildren copy the transition
                    // from this child as they load.
                    childCond.parent = this;
                    childCond.transiton = transiton;
                    childCond.ReadByte(childCode, child, stringPool, srcFile);
                    children[i] = childCond;
                }
                
                // An unknown child code leaves a null slot; these are compacted out here, which
                // shifts later indexes down.
                if (hasLost)
                {
                    using (var tmp = new RecycleListVO<CpxCondition>())
                    {
                        var list = tmp.list;
                        foreach (var c in children)
                        {
                            if (c != null)
                                list.Add(c);
                        }

                        children = list.ToArray();
                    }
                }
            }
        }

        protected virtual void OnRead()
        {
        }

        //用户lua实现的扩展脚本
        private LuaTable _lua = null;
        private LuaFunction _call = null;
        
        private bool _luafetch = false;
        private void make_lua()
        {
            // The flag is set before Require, so a failed load is not retried, and later calls
            // find _call null.
            if (_luafetch)
                return;
            _luafetch = true;
            _lua = LuaManager.Require<LuaTable>(replaceLua);
            if (_lua == null)
            {
                GlobalLogger.Error($"{this.transiton.source.stateName} uselua but {replaceLua} is not lua");
                return;
            }
            //调用的方法
            _call = _lua.Get<LuaFunction>("isValidateNow");
        }
        
        public bool IsValidate(in TransitionContext ctx)
        {
            if (useReplace)
            {
                make_lua();
                // A missing module or function makes the condition false; it does not fall back to
                // CheckValidate.
                return _call != null && _call.Func<TransitionContext, bool>(ctx);
            }
            
            return CheckValidate(ctx);
        }
        
        protected abstract bool CheckValidate(in TransitionContext ctx);
    }
}
