/*
 * Base component for minimap icon generators. Subclasses pass the word id (as a localized name)
 * and the rotate flag to the icons they create, and decide creation and visibility for each scene
 * object.
 */
using game.ai.entity;
using game.physic;
using pure.lang;
using pure.refactor;
using UnityEngine;

namespace game.ui
{
    /// <summary>
    ///     小地图控件生成器基类
    /// </summary>
    public abstract class MapIconGenBase : MonoBehaviour, IMapIconGenerator
    {
        public int word;
        [PropertyDescriptor("是否旋转")] public bool rotate;

        public abstract IMapIcon Create(MapContainer_Dll map, ISceneObject en);

        public abstract bool Visible(ISceneObject self, MapSize size, Vector3 to);
    }
}
