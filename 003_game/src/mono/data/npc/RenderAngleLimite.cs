/*
 * Serializable render-angle settings: a supported angle and an offset as ints, a mirror flag with
 * its sector, and camera facing with a Y offset.
 */
using System;

namespace game.mono.data.npc
{
    [Serializable]
    public struct RenderAngleLimite
    {
        public int supportAngle;
        public int angleOffset;
        public bool mirror;
        public float mirrorSector;
        public bool faceCamera;
        public float faceCameraOffsetY;
    }
}
