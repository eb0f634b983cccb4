/*
 * Declares an empty MonoBehaviour component with no members of its own.
 */
using game.manager;
using game.mediator;
using game.ui;
using UnityEngine;
using pure.lua;

namespace dl.config
{
    public class PointGroup : MonoBehaviour{
    }
}
