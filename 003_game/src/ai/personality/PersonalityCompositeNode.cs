/*
 * Binds the generic sequence, parallel and selector nodes and the random decorator to the
 * personality input and output types. The random decorator takes its roll from the host NPC's
 * nextRandom.
 */
using pure.behavior;
using game.ai.personality.core;
using XLua;
using game.ai.machine;
using UnityEngine;

namespace game.ai.personality
{
    public sealed class PersonalityComposition_Seq : BehaviorTree_Sequence<PersonalityInput, PersonalityOutput>
    {
    }

    public sealed class PersonalityComposition_Pal : BehaviorTree_Parallel<PersonalityInput, PersonalityOutput>
    {

    }

    public sealed class PersonalityComposition_Selector : BehaviorTree_SequenceSelector<PersonalityInput, PersonalityOutput>
    {

    }

    public sealed class PersonalityDeco_Random : BehaviorDeco_Random<PersonalityInput, PersonalityOutput>
    {
        protected override float GetRandom(PersonalityInput input)
        {
            return input.host.nextRandom;
        }
    }

}
