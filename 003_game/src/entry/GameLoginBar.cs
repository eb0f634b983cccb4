/*
 * Three ILoginBar implementations for the login flow to choose from. LoginBar_None ignores every
 * call. LoginBar_Simple activates a child panel found by path and shows only progress, through its
 * "bar" value. LoginBar_XLua also activates the panel and forwards version, phase, errors and
 * progress, plus a measured download speed, to a Lua object. Setters return the bar so calls can
 * be chained, and Dispose hides the panel unless SetKeep(true) was called.
 */
using pure.assetdb;
using pure.lua;
using pure.net;
using pure.utils.memory;
using pure.utils.task;
using game.mediator;
using game.ui;
using UnityEngine;
using XLua;

namespace game.entry
{
    
    /// <summary>
    /// Returned when no preloaded login asset is instantiated, so the flow can drive a bar without
    /// null checks.
    /// </summary>
    internal class LoginBar_None : ILoginBar
    {
        void System.IDisposable.Dispose()
        {
            
        }

        ILoginBar ILoginBar.SetKeep(bool val)
        {
            return this;
        }

        public ILoginBar SetVersion(VersionData v)
        {
            return this;
        }

        public ILoginBar SetPhase(int v)
        {
            return this;
        }

        void ILoginBar.ShowError(string err)
        {
            
        }

        void ILoginBar.ShowErrorCode(int code)
        {
            
        }

        void ILoginBar.SetProgress(float loaded, float total)
        {
            
        }
    }
    internal class LoginBar_Simple : UIRendererBase,ILoginBar
    {
        /// <summary>
        /// Looks up path under go, sets that child active or inactive and returns it. A missing
        /// root or child returns null and changes nothing.
        /// </summary>
        private static GameObject set_enable(GameObject go,string path,bool enabled)
        {
            if (!go) return null;
            var tran = go.transform.Find(path);
            if (!tran)
            {
                return null;
            }
            go = tran.gameObject;
            GameObjectUtils.SetActive(go, enabled);
            return go;
        }

        private Transform _root;
        internal LoginBar_Simple(GameObject inst, string path)
        {
            // An empty path or a missing child leaves _root null, so renderRoot is null and
            // Dispose has nothing to hide.
            var panel = string.IsNullOrEmpty(path)? null : set_enable(inst, path, true);
            if (!panel || panel== null) return;
            _root = panel.transform;
        }

        protected override Transform renderRoot => _root;

        /// <summary>
        /// Only an unkept bar is hidden and drops its root; a kept bar stays visible after
        /// disposal.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            if (_root && !_keep)
            {
                GameObjectUtils.SetActive(_root.gameObject, false);
                _root = null;
            }
        }

        private bool _keep;
        ILoginBar ILoginBar.SetKeep(bool val)
        {
            _keep = val;
            return this;
        }

        public ILoginBar SetVersion(VersionData v)
        {
            return this;
        }

        public ILoginBar SetPhase(int v)
        {
            return this;
        }

        void ILoginBar.SetProgress(float loaded, float total)
        {
            // Sends the fraction loaded/total, e.g. 30 of 120 gives 0.25. This is float division,
            // so a total of 0 gives infinity or NaN instead of throwing.
            this.SetValue<float>("bar", loaded / total);
        }

        void ILoginBar.ShowError(string err)
        {
        }

        void ILoginBar.ShowErrorCode(int code)
        {
            
        }
    }

    public class LoginBar_XLua : UIRendererBase, ILoginBar
    {
        private static GameObject set_enable(GameObject go, string path, bool enabled)
        {
            if (!go) return null;
            var tran = go.transform.Find(path);
            if (!tran)
            {
                return null;
            }
            go = tran.gameObject;
            GameObjectUtils.SetActive(go, enabled);
            return go;
        }
        private ILuaBar _lua;
        private Transform _root;
        private bool _keep;
        /// <summary>
        /// Takes ownership of b. If the panel cannot be found, b is disposed here; otherwise it is
        /// stored and receives onInit with this bar.
        /// </summary>
        public LoginBar_XLua(GameObject inst, string path,ILuaBar b)
        {
            var panel = string.IsNullOrEmpty(path)? null : set_enable(inst, path, true);
            if (!panel || panel== null)
            {
                if (b != null) b.Dispose();
                return;
            }
            _root = panel.transform;
            _lua = b;
            if (_lua == null) return;
            _lua.onInit(this);
        }

        protected override Transform renderRoot => _root;
        /// <summary>
        /// Updated on every progress call, so the Lua side gets a speed along with loaded and
        /// total.
        /// </summary>
        private DownloadSpeed _speeder = new DownloadSpeed();
        ILoginBar ILoginBar.SetKeep(bool val)
        {
            _keep = val;
            return this;
        }

        ILoginBar ILoginBar.SetVersion(VersionData v)
        {
            if (_lua != null)
            {
                _lua.setVersion(this,v);
            }
            return this;
        }

        public ILoginBar SetPhase(int v)
        {
            if (_lua != null)
            {
                _lua.setPhase(this,v);
            }
            return this;
        }
        void ILoginBar.ShowError(string err)
        {
            if (_lua != null)
            {
                _lua.onError(this,err);
            }
        }

        void ILoginBar.ShowErrorCode(int code)
        {
            if (_lua != null)
            {
                _lua.onErrorCode(this,code);
            }
        }

        void ILoginBar.SetProgress(float loaded, float total)
        {
            _speeder.Update(loaded, total);
            if (_lua != null)
            {
                _lua.onUpdate(this,loaded,total,_speeder.speed);
            }
        }

        /// <summary>
        /// Does the same work as SetProgress, wrapped in a TimeWatcher labelled "progress".
        /// </summary>
        public void DebugSetProgress(float loaded, float total)
        {
            using (new TimeWatcher("progress"))
            {
                _speeder.Update(loaded, total);
                if (_lua != null)
                {
                    _lua.onUpdate(this,loaded,total,_speeder.speed);
                }
            }
        }

        /// <summary>
        /// One public Dispose serves both class and interface callers. Lua receives onDestroy
        /// before its object is disposed and dropped, then the panel is hidden unless kept. A
        /// second call skips the Lua part because _lua is already null.
        /// </summary>
        public void Dispose()
        {
            if (_lua != null)
            {
                _lua.onDestroy(this);
                _lua.Dispose();
                _lua = null;
            }
            
            if (_root && !_keep)
            {
                GameObjectUtils.SetActive(_root.gameObject, false);
                _root = null;
            }
        }
    }
}
