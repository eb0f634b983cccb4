/*
 * Declares an abstract MonoBehaviour base that has no members of its own.
 */
using game.ai;
using game.ai.entity;
using game.entry;
using pure.database;
using pure.lua;
using pure.refactor;
using pure.scene.enumerators;
using pure.utils.fileTools;
using pure.utils.json;
using UnityEngine;

namespace game.debug
{
    public abstract class HostDebug_Dll : MonoBehaviour
    {
    }
}
