/*
 * Binds the file-loaded tree component to fire effect root trees.
 */
using game.ai.firefx;
using pure.assetdb;
using pure.refactor;
using UnityEngine;
namespace game.mono.ai
{
    public abstract class FireFxAsset_Dll : TreeAsset_Dll<FireFxRoot>
    {
    }
}
