/*
 * Wraps an existing scene object as a client-led model entity for UI skill previews. It copies the
 * object's position, rotation, name and instance id, and attaches a UIFireRenderer for it.
 */
using game.ai.client;
using game.ai.entity;
using UnityEngine;

namespace game.ui
{
    class UIFireHero : ModelEntity
    {
        internal UIFireHero(GameObject obj, AvatarImage3D_Dll avatar)
        {
            navLayer = -1;
            rotate = obj.transform.rotation;
            MoveTo(obj.transform.position);
            name = obj.name;
            runtimeId = obj.GetInstanceID();
            aiLeader = AILeading.ByClient;
            Attach(new UIFireRenderer(obj, avatar));
        }

        /// <summary>
        /// Speed is always 0 and assignments are ignored.
        /// </summary>
        public override float speed { get { return 0; } set { } }
    }
}
