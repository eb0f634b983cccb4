// ************************************************
// filename:    Firefx.Deco.cs
// create_time: 2022-08-05 17:30:20
// describe:
//
// ************************************************

// ReSharper disable once CheckNamespace

using System;
using pure.behavior;

namespace game.ai.firefx {
    public sealed class FirefxDeco_Time : BehaviorDeco_Wait<FireFxInput, FireFxOutput> {
        /// <summary>
        /// The wait's random value is drawn from input.host.nextRandom, so it comes from the host
        /// entity.
        /// </summary>
        protected override float GetRandom(FireFxInput input) {
            return input.host.nextRandom;
        }
    }

    public sealed class FirefxDeco_Random : BehaviorDeco_Random<FireFxInput, FireFxOutput> {
        protected override float GetRandom(FireFxInput input) {
            return input.host.nextRandom;
        }
    }

    public sealed class FirefxDeco_Repeat : BehaviorDeco_Repeat<FireFxInput, FireFxOutput> {
        /// <summary>
        /// Gives the base class the host's randomSeed, a System.Random, rather than a single float.
        /// </summary>
        protected override Random GetRandom(FireFxInput input) {
            return input.host.randomSeed;
        }
    }

    /// <summary>
    /// These three decorators add nothing to their bases apart from binding them to the fire-fx
    /// input and output types.
    /// </summary>
    public sealed class FirefxDeco_UntilSuccess : BehaviorDeco_UntilSucess<FireFxInput, FireFxOutput> {
    }

    public sealed class FirefxDeco_UntilFailure : BehaviorDeco_UntilFailure<FireFxInput, FireFxOutput> {
    }

    public sealed class FirefxDeco_NeverStop : BehaviorDeco_NeverStop<FireFxInput, FireFxOutput> {
    }
}
