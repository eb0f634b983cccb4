/*
 * Image contract exposing sprite, override sprite, material, color and enabled state, with calls
 * to mark the material or vertices dirty. ILuaEvent adds Lua function listeners on top of
 * IEventInvoker, and the UI event contracts build on it.
 */
using JetBrains.Annotations;
using pure.utils.events;
using UnityEngine;
using UnityEngine.UI;

namespace pure.ui
{
    public interface IImage
    {
        Sprite   sprite   { get; set; }
        Sprite   overrideSprite { get; set; }
        [PublicAPI]
        Material material { get; set; }
        Color    color    { get; set; }

        void SetMaterialDirty();
        void SetVerticesDirty();

        bool enabled { get; set; }
    }

    public interface ILuaEvent : IEventInvoker
    {
        void AddListener(XLua.LuaFunction call);
        void RemoveListener(XLua.LuaFunction call);
    }
}
