/*
 * Adds nothing to GridLayoutAlign_Dll and inherits that grid layout unchanged.
 */
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using pure.ui;
using System;

using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

using XLua;

namespace game.ui
{
    public abstract class GridLayoutLua_Dll : GridLayoutAlign_Dll
    {

    }
}
