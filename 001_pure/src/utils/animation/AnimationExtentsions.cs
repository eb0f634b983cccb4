/*
 * Extension helpers for Unity's legacy Animation and for Animator: removing every clip, waiting
 * out an Animator layer transition, and coroutines that play to completion. The two PlayProcess
 * coroutines reset and start playback, then yield once per frame until it ends; the overload
 * without a clip polls each state's normalizedTime and then pins every enabled state to its last
 * frame through SetNotmalizeTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace pure.utils.animation {
    public static class AnimationExtentsions {
    
        public static void Clear(this Animation a) {
            if (!a) {
                return;
            }

            // Clips are copied out first because removing them inside the foreach would change the
            // state collection being enumerated.
            var clips = new List<AnimationClip>();
            foreach (AnimationState state in a) {
                clips.Add(state.clip);
            }

            foreach (var c in clips) {
                a.RemoveClip(c);
            }
        }

        public static IEnumerator WaitTransitionDone(this Animator a, int layer = 0) {
            if (!a) {
                yield break;
            }

            // One frame is skipped before polling so a transition requested this frame has been
            // picked up by the Animator's update.
            yield return null;
            while (a.IsInTransition(layer)) {
                yield return null;
            }
        }


        public static IEnumerator PlayProcess(this Animation a, PlayMode mode = PlayMode.StopAll) {
            var s = a.clip;
            if (s) {
                s.legacy = true;
            }
            a.wrapMode = WrapMode.Once;
            a.Stop();
            foreach (AnimationState o in a) {
                if (a.clip) {
                    a.clip.legacy = true;
                }

            
                o.time = 0;
                o.normalizedTime = 0;
            }

            a.Play(mode);
            a.Sample();
            foreach (AnimationState state in a) {
                bool played = false;
                for (;;) {
                    if (!state || !state.enabled) {
                        break;
                    }

                    var n = state.normalizedTime;
                    if (n >= 0.1f) {
                        played = true;
                    }

                    // A state counts as finished at 0.995, or when it has passed 0.1 and then
                    // drops back below it, e.g. 0.05, 0.3, 0.8, then 0.02 ends the wait; states
                    // are waited on one after another.
                    if (n >= 0.995 || played && n < 0.1f) {
                        break;
                    }

                    yield return null;
                }

                if (!a) {
                    break;
                }
            }

            // Pinning to 1 and sampling leaves the pose on the final frame even when polling
            // stopped just short of it.
            a.SetNotmalizeTime(1);
            a.Sample();
        }

        public static IEnumerator PlayProcess(this Animation a, AnimationClip clip,
            PlayMode mode = PlayMode.StopAll) {
            clip.legacy = true;
            a.Stop();
            a.Clear();
            a.AddClip(clip, clip.name);
            a.clip = clip;
            a.wrapMode = WrapMode.Once;
            a.Rewind();
            a.Play(mode);
            a.Sample();
            while (a.isPlaying) {
                yield return null;
            }
        }

        public static void SetNotmalizeTime(this Animation a, float v) {
            if (!a) {
                return;
            }

            foreach (AnimationState o in a) {
                if (!o || o == null || !o.enabled) {
                    continue;
                }

                o.normalizedTime = v;
            }
        }
    }
}
