// ************************************************
// filename:    Firefx.Composite.cs
// create_time: 2022-07-03 15:01:05
// describe:
//
// ************************************************

using pure.behavior;

namespace game.ai.firefx
{
    /// <summary>
    /// Binds the generic sequence composite to FireFxInput and FireFxOutput; all logic comes from
    /// the base class.
    /// </summary>
    public sealed class FirefxComposite_Sequence : BehaviorTree_Sequence<FireFxInput, FireFxOutput>
    {
    }

    public sealed class FirefxComposite_SequenceSelector : BehaviorTree_SequenceSelector<FireFxInput, FireFxOutput>
    {
    }

    /// <summary>
    /// The parallel variants are likewise bound to the fire-fx types with no overrides.
    /// </summary>
    public sealed class FirefxComposite_Parallel : BehaviorTree_Parallel<FireFxInput, FireFxOutput>
    {
    }

    public sealed class FirefxComposite_ParallelSelector : BehaviorTree_ParallelSelector<FireFxInput, FireFxOutput>
    {
    }
}
