/*
 * Binds a mediator's lifecycle to a Lua table created from the setting's script file. On first use
 * the table is created, and its onShow, onHide, onInit, onDestroy, onPause, onResume, onVisible
 * and isRelatedToScene functions are looked up. Each lifecycle override then forwards to the
 * matching function with the table as the first argument. Missing functions are skipped, and
 * exceptions from Lua are logged rather than thrown. OnDestroy runs onDestroy and then disposes
 * and clears every cached function reference.
 */
using pure.lua;
using game.mediator.setting;
using game.mediator.enums;
using UnityEngine;
using XLua;
using pure.utils.debug;

namespace game.mediator.comp
{
    /// <summary>
    /// Lua组件
    /// </summary>
    public sealed class MediatorComp_Lua : MediatorCompCore
    {
        /// <summary>
        /// 对应Lua表
        /// </summary>
        LuaTable _lua;

        /// <summary>
        /// 脚本函数 - OnShow
        /// </summary>
        LuaFunction _on_show;

        /// <summary>
        /// 脚本函数 - OnHide
        /// </summary>
        LuaFunction _on_hide;

        /// <summary>
        /// 脚本函数 - OnInit
        /// </summary>
        LuaFunction _on_init;

        /// <summary>
        /// 脚本函数 - OnDestory
        /// </summary>
        LuaFunction _on_destory;

        /// <summary>
        /// 脚本函数 - OnPause
        /// </summary>
        LuaFunction _on_pause;

        /// <summary>
        /// 脚本函数 - OnResume
        /// </summary>
        LuaFunction _on_resume;

        /// <summary>
        /// Optional predicate; when the script does not define it, the component counts as related
        /// to every scene.
        /// </summary>
        LuaFunction _is_releted_scene;

        LuaFunction _on_visible;

        /// <summary>
        /// Script path from the setting, read only when the table is created lazily.
        /// </summary>
        string _luafile;

        /// <summary>
        /// 获取Lua表
        /// </summary>
        internal LuaTable lua
        {
            get { return _lua; }
        }

        void ensure_lua()
        {
            // Once a table exists, later calls return at once, so the script instance is created
            // once per component. If an exception occurs before _lua is set, it is logged and the
            // next call tries again.
            if (_lua)
                return;

            try
            {
                LuaManager.TryCreateInstance(_luafile, out _lua, "create");
                _lua.TryGet("onShow", out _on_show);
                _lua.TryGet("onHide", out _on_hide);
                _lua.TryGet("onInit", out _on_init);
                _lua.TryGet("onDestroy", out _on_destory);
                _lua.TryGet("onPause", out _on_pause);
                _lua.TryGet("onResume", out _on_resume);
                _lua.TryGet("onVisible", out _on_visible);
                _lua.TryGet("isRelatedToScene", out _is_releted_scene);
            }
            catch (System.Exception ex)
            {
                GlobalLogger.Error(ex);
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        internal MediatorComp_Lua(MediatorCore med, PanelSetting_Lua setting) : base(med, setting)
        {
            // The constructor only stores the file name; the script is not loaded until the first
            // lifecycle call.
            _luafile = setting.luaFile;
        }

        void try_call(LuaFunction call)
        {
            // An unset function is skipped, so scripts may leave out any callback.
            if (!call) return;
            try
            {
                // The table is passed first so the Lua function receives it as self, as a method
                // defined with a colon would.
                call.Action(_lua);
            }
            catch (System.Exception ex)
            {
                GlobalLogger.Error(ex);
            }
        }

        void try_call<T>(LuaFunction call, T o)
        {
            if (!call) return;
            try
            {
                call.Action(_lua, o);
            }
            catch (System.Exception ex)
            {
                GlobalLogger.Error(ex);
            }
        }

        void try_call<T1, T2>(LuaFunction call, T1 arg1, T2 arg2)
        {
            if (!call) return;
            try
            {
                call.Action(_lua, arg1, arg2);
            }
            catch (System.Exception ex)
            {
                GlobalLogger.Error(ex);
            }
        }

        /// <summary>
        /// 显示时
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="position"></param>
        /// <param name="phase"></param>
        public override void OnShow(object obj, object position, ShowHidePhase phase)
        {
            // The table is ensured before the phase check, so even an ignored phase call creates
            // the script instance.
            ensure_lua();
            if (phase != showPhase)
                return;

            // onShow receives both the show argument and the position.
            try_call(_on_show, obj, position);
        }

        /// <summary>
        /// 隐藏时
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="phase"></param>
        public override void OnHide(object obj, ShowHidePhase phase)
        {
            ensure_lua();
            if (phase != hidePhase)
                return;

            try_call(_on_hide, obj);
        }

        /// <summary>
        /// 初始化时
        /// </summary>
        public override void OnInit()
        {
            ensure_lua();
            // onInit and onDestroy receive the mediator, while pause and resume receive only the
            // table.
            try_call(_on_init, mediator);
        }

        /// <summary>
        /// 销毁时
        /// </summary>
        public override void OnDestroy()
        {
            // Because of this call, destroying a component that was never used still creates the
            // script so that onDestroy can run.
            ensure_lua();
            try_call(_on_destory, mediator);
            _on_show?.Dispose();
            _on_hide?.Dispose();
            _on_init?.Dispose();
            _on_destory?.Dispose();
            _on_pause?.Dispose();
            _on_resume?.Dispose();
            _is_releted_scene?.Dispose();
            _on_visible?.Dispose();
            // With the references nulled, later calls skip through try_call's check. ensure_lua
            // does not reload because _lua is still set.
            _on_show = _on_hide =
            _on_init = _on_destory =
            _on_pause = _on_resume = null;
            _is_releted_scene = _on_visible = null;
        }

        /// <summary>
        /// 暂停时
        /// </summary>
        public override void OnPause()
        {
            ensure_lua();
            try_call(_on_pause);
        }

        /// <summary>
        /// 继续时
        /// </summary>
        public override void OnResume()
        {
            ensure_lua();
            try_call(_on_resume);
        }

        /// <summary>
        /// 可见性变化时
        /// </summary>
        public override void OnVisibleChange(bool val)
        {
            ensure_lua();
            try_call(_on_visible, val);
        }


        public bool isRelatedToScene(int sceneType)
        {
            ensure_lua();
            try
            {
                // Returns true when the predicate is missing and otherwise returns the Lua result.
                // An exception yields false.
                return _is_releted_scene == null || _is_releted_scene.Func<LuaTable, int, bool>(_lua, sceneType);
            }
            catch (System.Exception ex)
            {
                GlobalLogger.Error(ex);
                return false;
            }
        }
    }
}
