/*
 * Declares two empty MonoBehaviour components, PlaceReborn and PlayerRelationSetting, neither with
 * members.
 */
using game.mono;
using pure.utils.memory;
using UnityEngine;

namespace dl.config
{
    public class PlaceReborn : MonoBehaviour
    {
    }

    //玩家关系设置器
    public class PlayerRelationSetting : MonoBehaviour{  
    }
}
