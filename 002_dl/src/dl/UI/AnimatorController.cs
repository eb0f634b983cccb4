/*
 * Lets callers, including Lua through XLua's LuaCallCSharp attribute, drive an Animator through
 * IValueField setters. A lone string fires a trigger, and a key with a float or bool sets that
 * parameter; nothing happens while _animator is null.
 */
using System;
using pure.lua;
using pure.ui;
using UnityEngine;
using XLua;

namespace dl.UI
{
    [LuaCallCSharp]
    public class AnimatorController:MonoBehaviour, IValueField<string>, IValueField<string, float>, IValueField<string, bool>
    {
        public Animator _animator;
        
        public void SetValue(string val)
        {
            if (_animator == null)
            {
                return;
            }

            _animator.SetTrigger(val);
        }

        public string GetValue()
        {
            throw new NotImplementedException();
        }

        public void SetValue(string key, float val)
        {
            if (_animator == null)
            {
                return;
            }

            _animator.SetFloat(key, val);
        }

        public float GetValue(string key)
        {
            throw new NotImplementedException();
        }

        public void SetValue(string key, bool val)
        {
            if (_animator == null)
            {
                return;
            }

            _animator.SetBool(key, val);
        }

        /// <summary>
        /// Implemented explicitly because a float-returning GetValue(string) already exists; it is
        /// reachable only through an IValueField&lt;string, bool&gt; reference.
        /// </summary>
        bool IValueField<string, bool>.GetValue(string key)
        {
            throw new NotImplementedException();
        }
    }

}
