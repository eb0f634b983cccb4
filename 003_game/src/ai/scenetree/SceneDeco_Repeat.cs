/*
 * Scene-typed repeat decorator that takes its randomness from the host's seeded generator, plus a
 * never-stop decorator with no changes.
 */
using System;
using game.ai.entity;
using pure.behavior;

namespace game.ai.scenetree
{
    public sealed class SceneDeco_Repeat : BehaviorDeco_Repeat<SceneInput,SceneOutput>
    {
        protected override Random GetRandom(SceneInput input)
        {
            return input.host.randomSeed;
        }
    }

    public sealed class SceneDeco_NeverStop:BehaviorDeco_NeverStop<SceneInput,SceneOutput>
    {
        
    }
}
