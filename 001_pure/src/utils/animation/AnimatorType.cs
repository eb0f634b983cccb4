/*
 * Holds Animator parameter hashes computed once at class load through GetHash, plus a phase enum
 * and a check for which parameters must always be pushed. IsMandatory compares a hash against a
 * small fixed set made of Block and IsDead.
 */
namespace pure.utils.animation {
    public static class AnimatorType {
        public static int GetHash(string key) {
            return physic.NavDll.AnimHash(key);
        }

        public static string GetName(int code) {
            return "<runtime_unknown>";
        }


        /// <summary>
        /// Reading each listed field forces the static initializers, and so their GetHash calls, to
        /// have run; the sum itself carries no meaning and may wrap silently under C#'s default
        /// unchecked arithmetic.
        /// </summary>
        public static int init() {
            return IsRunning + IsDead + IsVertigo + HasHorse + Block + SpeedMode + RandomMode +
                   SetMode + AwayMode + PhaseMode + DirMode + AttackMode + TriggerHit + TriggerJump + ShieldBroken + HitBack + WeaponMode +
                   MountMode;
        }

        public static readonly int IsRunning = GetHash("isRunning");
        public static readonly int IsVertigo = GetHash("isVertigo");
        public static readonly int IsDead = GetHash("isDead");
        public static readonly int HasHorse = GetHash("hasHorse");
        public static readonly int Block = GetHash("block");
        public static readonly int SpeedMode = GetHash("speedMode");
        public static readonly int RandomMode = GetHash("randomMode");
        public static readonly int SetMode = GetHash("setMode");
        public static readonly int AwayMode = GetHash("awayMode");
        public static readonly int PhaseMode = GetHash("phaseMode");
        public static readonly int DirMode = GetHash("dirMode");
        public static readonly int AttackMode = GetHash("attackMode");
        public static readonly int AnimSpeed = GetHash("animSpeed");

        public static readonly int TriggerHit = GetHash("Hit");
        public static readonly int TriggerJump = GetHash("Jump");
        public static readonly int TriggerPunch = GetHash("Punch");
        public static readonly int TriggerBackfree = GetHash("Backfree");
        public static readonly int ShieldBroken = GetHash("ShieldBroken");

        public static readonly int HitBack = GetHash("Hitback");
        public static readonly int WeaponMode = GetHash("weaponMode");
        public static readonly int MountMode = GetHash("mountMode");
        public static readonly int GroundMode = GetHash("groundMode");
        /// <summary>
        /// Produced by mathTools.GUID.GetHashCode instead of GetHash.
        /// </summary>
        public static readonly int HIT_GROUD_EVENT = mathTools.GUID.GetHashCode("hit_ground_event");

        public enum Phase {
            Enter,
            Mid,
            End,
            Keep,
            Lying
        }

        /// <summary>
        /// Static fields initialize in textual order, so this array must stay below Block and
        /// IsDead; declared above them it would capture zeros.
        /// </summary>
        private static readonly int[] force_update_types = {Block, IsDead};

        /// <summary>
        /// Linear scan; returns true only for the Block or IsDead hash.
        /// </summary>
        public static bool IsMandatory(int hash) {
            for (var index = 0; index < force_update_types.Length; index++) {
                if (hash == force_update_types[index]) {
                    return true;
                }
            }

            return false;
        }
    }
}
