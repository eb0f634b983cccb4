/*
 * Clickable that cannot be enabled: OnEnable runs the base setup and then always throws an
 * exception.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using pure.ui;
using pure.utils;
using pure.utils.mathTools;
using pure.utils.memory;
using pure.ticker;
using pure.utils.debug;
using Object = UnityEngine.Object;

namespace game.ui
{
    abstract public class TimeLocker_Dll : PClickable_Dll
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            
            throw new Exception("TimeLocker_Dll is Obsolute");
        }
    }
}
