/*
 * Holds a serializable think entry: a think phase and a source component whose personality tree
 * control is resolved the first time root is read. ResetSource lets the source be swapped at
 * runtime.
 */
using System;
using UnityEngine;
using pure.refactor;
using game.ai.personality;
using game.mono.ai;

namespace game.mono.data
{
    [Serializable]
    public class SourceThink
    {
        [EnumDescriptor]
        public ThinkPhase mode;
        public Component source;
        private PersonalityRoot _root;
        public PersonalityRoot root
        {
            get
            {
                if (_root == null)
                {
                    // If the cast to TreeSource of PersonalityRoot fails or the object tests
                    // false, this throws and nothing is cached.
                    TreeSource<PersonalityRoot> tsrc = source as TreeSource<PersonalityRoot>;
                    if (tsrc == null || !tsrc)
                    {
                        throw new Exception("source is not a personality tree");
                    }
                    _root = tsrc.GetControl();
                }
                return _root;
            }
        }

        /// <summary>
        /// Clearing _root first makes the next root read resolve from the new source. Without it,
        /// root would keep returning the old tree's control.
        /// </summary>
        public void ResetSource(Component src)
        {
            _root = null;
            source = src;
        }
    }
}
