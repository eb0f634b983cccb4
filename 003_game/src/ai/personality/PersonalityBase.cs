/*
 * Gives personality behaviour-tree nodes a shared base over PersonalityInput and
 * PersonalityOutput, and supplies an equality comparer for ThinkPhase values.
 */
using game.ai.entity;
using game.ai.machine;
using game.ai.personality.core;
using pure.behavior;
using System.Collections.Generic;
using pure.utils.timeScale;
using game.manager;
using pure.utils.memory;
using game.ai.personality.message;
using game.ai.personality.task;
using UnityEngine;
using pure.database.tree;

namespace game.ai.personality
{
    public abstract class PersonalityBase : BehaviorTree<PersonalityInput, PersonalityOutput>
    {
        protected PersonalityBase()
        {

        }
    }

    /// <summary>
    /// Compares phases by value and hashes each by its integer value, so ThinkPhase can be used as
    /// a key in hashed collections.
    /// </summary>
    class ThinkPhaseComparer : IEqualityComparer<ThinkPhase>
    {
        public bool Equals(ThinkPhase x, ThinkPhase y)
        {
            return x == y;
        }

        public int GetHashCode(ThinkPhase obj)
        {
            return (int)obj;
        }
    }
}
