/*
 * Writes Animator parameters by name or hash, plays states, sets playback speed, and drives
 * secondary animators found under a named FbxBone_Dll child. Every SetParameter path ends in
 * push_name_value, which converts the float argument to the parameter's type and skips writes that
 * would not change a bool or int. The overload without a type first looks the type up in the
 * controller's parameter list; the Aux methods first resolve the animator through
 * try_get_animator.
 */
using System;
using pure.scene;
using pure.scene.asset;
using UnityEngine;

namespace pure.utils.animation {
    public static class AnimatorUtils {
        public static void SetParameter(Animator animator, string name, AnimatorControllerParameterType type, float value) {
            // Hashes with Animator.StringToHash and leaves every check to the hash overload.
            SetParameter(animator, Animator.StringToHash(name), type, value);
        }
        
        public static void SetParameter(this Animator animator, int hash, AnimatorControllerParameterType type, float value) {
            if (!animator || !animator.isActiveAndEnabled)
            {
                return;
            }

            // A hash of 0 is treated as no parameter and ignored.
            if (hash == 0)
            {
                return;
            }

            push_name_value(animator, type, hash, value);
        }

        public static void SetParameter(Animator animator, int nameHash, float value) {

            
            // Hashes not declared on the controller are ignored silently; the lookup is a linear
            // scan of animator.parameters.
            if (animator && animator.try_get_parameter(nameHash, out var p)) {
                push_name_value(animator, p.type, nameHash, value);
            }
        }

        private static void push_name_value(Animator animator, AnimatorControllerParameterType type, int hash, float value) {
            if (!animator.runtimeAnimatorController) {
                Debug.LogError($"{animator.name} has not runtime contoller", animator);
                return;
            }
            
            // Bool is true only for exactly 1 (0.5 or 2 give false); Int truncates toward zero
            // (2.9 becomes 2, -1.5 becomes -1); float and trigger are written on every call, and a
            // trigger ignores value.
            switch (type) {
                case AnimatorControllerParameterType.Bool:
                    if (value.Equals(1) == animator.GetBool(hash)) return;
                    animator.SetBool(hash, value.Equals(1));
                    break;
                case AnimatorControllerParameterType.Int:
                    var ivalue = (int) value;
                    if (ivalue == animator.GetInteger(hash)) return;
                    animator.SetInteger(hash, ivalue);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(hash, value);
                    break;
                case AnimatorControllerParameterType.Trigger:
                    animator.SetTrigger(hash);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }


        private static bool try_get_parameter(this Animator a, int hash, out AnimatorControllerParameter p) {
            p = null;
            if (!a || !a.isActiveAndEnabled) {
                return false;
            }
            
            var ps = a.parameters;
            for (int j = 0, _count = ps.Length; j < _count; j++) {
                if (ps[j].nameHash == hash) {
                    p = ps[j];
                    return true;
                }
            }

            return false;
        }

        public static void PlayAnimator(Animator animator, string stateName) {
            // Only layer 0 is checked for the state; if it is missing nothing plays and nothing is
            // reported.
            if (animator && animator.isActiveAndEnabled && animator.HasState(0, Animator.StringToHash(stateName))) {
                animator.Play(stateName);
            }
        }

        public static void SetSpeed(Transform transform, float speed) {
            SetSpeed(transform, speed, true);
        }

        public static void SetSpeed(Transform transform, float speed, bool recruisive) {
            if (recruisive) {
                // GetComponentsInChildren includes this transform's own Animator and by default
                // skips inactive objects; transform must not be null.
                var ms = transform.GetComponentsInChildren<Animator>();
                for (int i = 0, _count = ms.Length; i < _count; i++) {
                    ms[i].speed = speed;
                }
            }
            else {
                var m = transform.GetComponentInChildren<Animator>();
                if (m) {
                    m.speed = speed;
                }
            }
        }

        public static void SetSpeed(Animator animator, float speed) {
            if (animator) {
                animator.speed = speed;
            }
        }

        public static void PlayAuxAnimator(GameObject o, string bone, string stateName) {
            if (try_get_animator(o, bone, out var animator)) {
                PlayAnimator(animator, stateName);
            }
        }

        public static void SetAuxParameter(GameObject o, string bone, string param, AnimatorControllerParameterType type, float val) {
            if (try_get_animator(o, bone, out var animator)) {
                AnimatorUtils.SetParameter(animator, param, type, val);
            }
        }

        public static void RewindAux(GameObject o, string bone) {
            if (try_get_animator(o, bone, out var animator)) {
                // Rebind resets the animator back to its default pose and state.
                animator.Rebind();
            }
        }

        private static bool try_get_animator(GameObject o, string bone, out Animator animator) {
            animator = null;
            return o && try_get_animator(o.transform, bone, out animator);
        }
        /// <summary>
        /// Returns the Animator under the first FbxBone_Dll whose object name equals bone; if that
        /// one has none, the result is false without trying later matches.
        /// </summary>
        private static bool try_get_animator(Transform o, string bone, out Animator animator) {
            animator = null;
            if (!o) {
                return false;
            }

            var fbxs = o.GetComponentsInChildren<FbxBone_Dll>();
            for (int i = 0, _count = fbxs.Length; i < _count; i++) {
                if (fbxs[i].name == bone) {
                    animator = fbxs[i].GetComponentInChildren<Animator>();
                    return animator;
                }
            }
            return false;
        }
    }
}
