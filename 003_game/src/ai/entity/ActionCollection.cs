/*
 * Holds an entity's scene actions, each keyed by action type and phase, plus a cache of tree
 * runners keyed by source hash. Every member locks on one shared object, so calls are serialized.
 * Set replaces the whole list, Change edits or appends one entry, and TryGet looks entries up.
 * CacheRunner stores a runner that GetCachedRunner later takes out once, and RemoveCacheAt exits
 * the runner and drops it.
 */
using System;
using game.ai.scenetree;
using game.mono.ai;
using game.mono.data;
using game.mono.mono;
using pure.utils.memory;
using UnityEngine;
namespace game.ai.entity
{
    public class ActionCollection
    {
        public void Set(SourceScene[] list)
        {
            lock (_root)
            {
                _actions = list;
                // Entries whose tree source is missing or destroyed are dropped. The pooled list
                // is used only when at least one entry is bad; otherwise the caller's array is
                // kept as is.
                var valid = true;
                for (int i = 0; i < list.Length; i++)
                {
                    if (!list[i].treeSource)
                    {
                        valid = false;
                        break;
                    }
                }
                if (!valid)
                {
                    using var list2 = new RecycleListVO<SourceScene>();
                    var l2 = list2.list;
                    for (int i = 0; i < list.Length; i++)
                    {
                        var it = list[i];
                        if (!it.treeSource)
                        {
                            Debug.LogError($"{it} lost");
                            continue;
                        }
                        l2.Add(it);
                    }

                    _actions = l2.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts as a shared empty array so lookups work before Set is ever called.
        /// </summary>
        private SourceScene[] _actions = nothing;
        private readonly object _root = new object();

        public void Change(ActionType m, ActionPhase phase, TreeSource<SceneActRoot> action)
        {
            lock (_root)
            {
                for (var i = 0; i < _actions.Length; i++)
                {
                    if (_actions[i].mode != m || _actions[i].phase != phase)
                    {
                        continue;
                    }

                    // The first entry matching both type and phase gets the new source; later
                    // duplicates are left alone.
                    _actions[i].ChangeSource(action);
                    return;
                }

                var source = new SourceScene
                {
                    mode = m,
                    phase = phase,
                    source = action
                };
                var len = _actions.Length;
                // Appends by copying into an array one longer; for example, 3 entries become 4,
                // with the new one last.
                var l2 = new SourceScene[len + 1];
                Array.Copy(_actions, l2, len);
                l2[l2.Length - 1] = source;
                _actions = l2;
            }
        }

        private readonly System.Collections.Generic.Dictionary<int, TreeActCache> _cache =
            new System.Collections.Generic.Dictionary<int, TreeActCache>();
        
        internal void CacheRunner(SourceScene src, TreeActCache runner)
        {
            lock (_root)
            {
                // A second runner for the same hash overwrites the first without exiting it.
                if (_cache.ContainsKey(src.hash))
                {
                    _cache[src.hash] = runner;
                }
                else
                {
                    _cache.Add(src.hash, runner);
                }
            }
        }

        internal TreeActCache GetCachedRunner(SourceScene src)
        {
            lock (_root)
            {
                TreeActCache r = null;
                if (_cache != null && _cache.TryGetValue(src.hash, out r))
                {
                    // Taking a runner removes it, so each cached runner is handed out at most
                    // once.
                    _cache.Remove(src.hash);
                }
                return r;
            }
        }

        public void RemoveCacheAt(ActionType m, ActionPhase phase)
        {
            lock (_root)
            {
                if (_cache == null)
                {
                    return;
                }
                if (!TryGet(m, phase, out var s)) return;
                if (!_cache.TryGetValue(s.hash, out var v)) return;
                // The runner is exited before it is forgotten, unlike GetCachedRunner, which hands
                // it over still live.
                v.Exit();
                _cache.Remove(s.hash);
            }
        }

        public bool TryGet(ActionType m, ActionPhase phase, out SourceScene act)
        {
            lock (_root)
            {
                // The first match in list order wins.
                for (var i = 0; i < _actions.Length; i++)
                {
                    if (_actions[i].mode != m) continue;
                    if (_actions[i].phase != phase) continue;
                    act = _actions[i];
                    return true;
                }

                act = null;
                return false;
            }
        }

        public bool TryGet(ActionType m, out SourceScene act)
        {
            return TryGet(m, ActionPhase.Normal, out act);
        }

        private static readonly SourceScene[] nothing = new SourceScene[0];
    }
}
