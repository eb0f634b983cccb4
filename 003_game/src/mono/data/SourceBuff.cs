/*
 * Holds one serializable buff entry: an update mode, a source component, and a control mode that
 * defaults to Blind. The root property turns the source into a scene-act tree control the first
 * time it is read and then caches it. The uniqueKey property builds a text key from the source
 * component's instance id once and then caches it.
 */
using System;
using UnityEngine;

using pure.refactor;

using game.mono.ai;
using game.ai.scenetree;

namespace game.mono.data
{
    [Serializable]
    public class SourceBuff
    {
        public enum UpdateMode
        {
            Self,
            WithDefault
        }

        public UpdateMode update;
        public Component source;

        private SceneActRoot _root;
        public SceneActRoot root
        {
            get
            {
                if (_root == null)
                {
                    // The source must be a TreeSource of SceneActRoot. If the cast gives null or
                    // the object tests false, the getter throws instead of caching anything, so
                    // the next read tries again.
                    TreeSource<SceneActRoot> tsrc = source as TreeSource<SceneActRoot>;
                    if (tsrc == null || !tsrc)
                    {
                        throw new Exception("source is not a scene act tree");
                    }
                    _root = tsrc.GetControl();
                }
                return _root;
            }
        }
        private string _uniqueKey = string.Empty;
        public string uniqueKey
        {
            get
            {
                if (string.IsNullOrEmpty(_uniqueKey))
                {
                    // The key uses the component's instance id. GetInstanceID below uses the id of
                    // the component's GameObject, so the two numbers can differ.
                    _uniqueKey = string.Format("__SOURCE_ACTON_{0}__", this.source.GetInstanceID());
                }
                return _uniqueKey;
            }
        }
        public int GetInstanceID()
        {
            return this.source.gameObject.GetInstanceID();
        }

        [EnumDescriptor]
        public BuffControlMode mode = BuffControlMode.Blind;
    }
}
