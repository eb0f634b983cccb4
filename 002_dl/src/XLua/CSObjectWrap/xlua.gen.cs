#if !XLUA_GENERAL && (!UNITY_WSA || UNITY_EDITOR) || (UNITY_WSA_10_0 && (ENABLE_IL2CPP || !UNITY_EDITOR)) || (UNITY_WP8_1 && (ENABLE_IL2CPP || !UNITY_EDITOR))
namespace XLua.CSObjectWrap
{
	using System;
	using LuaAPI = XLua.LuaDLL.Lua;
	using System.Collections.Generic;

public class gametutorITutorNodeBridge : LuaBase, game.tutor.ITutorNode {
    private List<string> _errorFunc;
	
	public static LuaBase __Create(int reference, LuaEnv luaenv)
    {
        return new gametutorITutorNodeBridge(reference, luaenv);
    }
    
    public gametutorITutorNodeBridge(int reference, LuaEnv luaenv) : base(reference, luaenv) {
        
    }
        
        
        long game.tutor.ITutorNode.groupId {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "groupId");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    long __gen_ret = LuaAPI.lua_toint64(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        long game.tutor.ITutorNode.guid {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "guid");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    long __gen_ret = LuaAPI.lua_toint64(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        string game.tutor.ITutorNode.tutorKey {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "tutorKey");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    string __gen_ret = LuaAPI.lua_tostring(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        string game.tutor.ITutorNode.prefab {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "prefab");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    string __gen_ret = LuaAPI.lua_tostring(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        int game.tutor.ITutorNode.status {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "status");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
            set {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "status");
                    LuaAPI.xlua_pushinteger(L, value);
                    if (0 != LuaAPI.xlua_psettable(L, -3))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    LuaAPI.lua_pop(L, 1);
                }
            }
        }
        
        int game.tutor.ITutorNode.maxCount {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "maxCount");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        string game.tutor.ITutorNode.description {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "description");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    string __gen_ret = LuaAPI.lua_tostring(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        float game.tutor.ITutorNode.duration {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "duration");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    float __gen_ret = (float)LuaAPI.lua_tonumber(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        UnityEngine.Vector2 game.tutor.ITutorNode.extend {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    var translator = luaEnv.translator as WrapPusher;
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "extend");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    UnityEngine.Vector2 __gen_ret;
                    translator.Get(L, -1, out __gen_ret);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        bool game.tutor.ITutorNode.autoSize {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "autoSize");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    bool __gen_ret = LuaAPI.lua_toboolean(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        int game.tutor.ITutorNode.shape {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "shape");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        object game.tutor.ITutorNode.targetObject {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    var translator = luaEnv.translator as WrapPusher;
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "targetObject");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    object __gen_ret = translator.GetObject(L, -1, typeof(object));
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
		
		protected override void DisposeSelf()
        {
            if (_errorFunc != null) {
                pure.utils.memory.ListPool<string>.Release(_errorFunc);
            }
            _errorFunc = null;
        }
}

public class gamesceneISceneDataBridge : LuaBase, game.scene.ISceneData {
    private List<string> _errorFunc;
	
	public static LuaBase __Create(int reference, LuaEnv luaenv)
    {
        return new gamesceneISceneDataBridge(reference, luaenv);
    }
    
    public gamesceneISceneDataBridge(int reference, LuaEnv luaenv) : base(reference, luaenv) {
        
    }
        
        
        long game.scene.ISceneData.id {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "id");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    long __gen_ret = LuaAPI.lua_toint64(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
            set {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "id");
                    LuaAPI.lua_pushint64(L, value);
                    if (0 != LuaAPI.xlua_psettable(L, -3))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    LuaAPI.lua_pop(L, 1);
                }
            }
        }
        
        int game.scene.ISceneData.placeId {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "placeId");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        int game.scene.ISceneData.sceneType {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "sceneType");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    int __gen_ret = LuaAPI.xlua_tointeger(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        string game.scene.ISceneData.file {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "file");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    string __gen_ret = LuaAPI.lua_tostring(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        string game.scene.ISceneData.extraFile {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "extraFile");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    string __gen_ret = LuaAPI.lua_tostring(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
        string game.scene.ISceneData.machine {
            get {
                lock (luaEnv.luaEnvLock) {
                    var L = luaEnv.L;
                    var oldTop = LuaAPI.lua_gettop(L);
                    LuaAPI.lua_getref(L, luaReference);
                    LuaAPI.xlua_pushasciistring(L, "machine");
                    if (0 != LuaAPI.xlua_pgettable(L, -2))
                    {
                        luaEnv.ThrowExceptionFromError(oldTop);
                    }
                    string __gen_ret = LuaAPI.lua_tostring(L, -1);
                    LuaAPI.lua_pop(L, 2);
                    return __gen_ret;
                }
            }
        }
        
		
		protected override void DisposeSelf()
        {
            if (_errorFunc != null) {
                pure.utils.memory.ListPool<string>.Release(_errorFunc);
            }
            _errorFunc = null;
        }
}

public class gamemediatorILuaBarBridge : LuaBase, game.mediator.ILuaBar {
    private List<string> _errorFunc;
	
	public static LuaBase __Create(int reference, LuaEnv luaenv)
    {
        return new gamemediatorILuaBarBridge(reference, luaenv);
    }
    
    public gamemediatorILuaBarBridge(int reference, LuaEnv luaenv) : base(reference, luaenv) {
        
    }
        
        
        void game.mediator.ILuaBar.setPhase(game.ui.UIRendererBase bar, int phase) {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("setPhase")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "setPhase");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("setPhase");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, bar);
                LuaAPI.xlua_pushinteger(L, phase);
                
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void game.mediator.ILuaBar.onInit(game.ui.UIRendererBase bar) {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("onInit")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "onInit");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("onInit");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, bar);
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void game.mediator.ILuaBar.onUpdate(game.ui.UIRendererBase bar, float loaded, float total, float speed) {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("onUpdate")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "onUpdate");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("onUpdate");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, bar);
                LuaAPI.lua_pushnumber(L, loaded);
                LuaAPI.lua_pushnumber(L, total);
                LuaAPI.lua_pushnumber(L, speed);
                
                if (LuaAPI.lua_pcall(L, 5, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void game.mediator.ILuaBar.onErrorCode(game.ui.UIRendererBase bar, int errCode) {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("onErrorCode")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "onErrorCode");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("onErrorCode");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, bar);
                LuaAPI.xlua_pushinteger(L, errCode);
                
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void game.mediator.ILuaBar.onError(game.ui.UIRendererBase bar, string errCode) {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("onError")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "onError");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("onError");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, bar);
                LuaAPI.lua_pushstring(L, errCode);
                
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void game.mediator.ILuaBar.onDestroy(game.ui.UIRendererBase bar) {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("onDestroy")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "onDestroy");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("onDestroy");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, bar);
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void game.mediator.ILuaBar.setVersion(game.ui.UIRendererBase bar, pure.assetdb.VersionData v) {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("setVersion")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                var translator = luaEnv.translator as WrapPusher;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "setVersion");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("setVersion");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                translator.Push(L, bar);
                translator.Push(L, v);
                
                if (LuaAPI.lua_pcall(L, 3, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void game.mediator.ILuaBar.Dispose() {
            lock (luaEnv.luaEnvLock) {
                if (_errorFunc != null && _errorFunc.Contains("Dispose")) {
                    return;
                }
                var L = luaEnv.L;
                var errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Dispose");
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.lua_settop(L, errFunc - 1);
                    if (_errorFunc == null) {
                        _errorFunc = pure.utils.memory.ListPool<string>.Get();
                    }
                    _errorFunc.Add("Dispose");
                    return;
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
		
		protected override void DisposeSelf()
        {
            if (_errorFunc != null) {
                pure.utils.memory.ListPool<string>.Release(_errorFunc);
            }
            _errorFunc = null;
        }
}
    
}
#endif
