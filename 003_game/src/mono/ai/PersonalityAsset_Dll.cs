/*
 * Binds the file-loaded tree component to personality root trees.
 */
using pure.refactor;
using UnityEngine;
using game.ai.personality;
namespace game.mono.ai
{
    public abstract class PersonalityAsset_Dll : TreeAsset_Dll<PersonalityRoot>
    {
    }
}
