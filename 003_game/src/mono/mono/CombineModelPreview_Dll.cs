/*
 * Builds a combined character model for preview and plays portrait skills on it. Callers change
 * parts through ChangeRenderer, which hands main, bone and auxiliary slots to the avatar and bone
 * combiners and stores animation slots as parameter values, then marks the prefab for rebuild.
 * Draw, run after invalidation, starts a coroutine that steps the combiners' build routines,
 * parents the resulting model under the container, applies the stored animator parameters and
 * replays the skill that was selected. Skills start only once a model exists and no rebuild is
 * pending, and finishing the last skill can deactivate the object.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono.avatar;
using game.ui;
using pure.database;
using pure.lua;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using UnityEngine.Assertions;
using XLua;

namespace game.mono.mono
{
    public abstract class CombineModelPreview_Dll : pure.scene.asset.AssetBehaviorCore
    {
        /// <summary>
        /// Notified through onComplete when a skill's action finishes, before the object may
        /// deactivate itself.
        /// </summary>
        public ISpaceSkillListener skillListener { get; set; }

        /// <summary>
        /// Assigning mainBone or avatars through their properties marks the prefab for rebuild.
        /// </summary>
        [SerializeField] private AvatarData _mainBone = new AvatarData();
        [SerializeField] private AvatarData[] _avatars = new AvatarData[0];
        [SerializeField] private PortraitSkill_Dll[] _skills = new PortraitSkill_Dll[0];
        /// <summary>
        /// -1 means no skill is selected.
        /// </summary>
        [SerializeField] private int _currentIndex = -1;
        [SerializeField] private bool _disableOnLastSkillFinished;

        private GameObject _runtime;
        /// <summary>
        /// Handle of the running build coroutine, kept so a newer build can stop it.
        /// </summary>
        private object _building;

        private AvatarCombiner _avatar;
        private BoneCombiner _bone;
        /// <summary>
        /// Animator parameter values keyed by parameter id; they are reapplied to the model after
        /// each build and emptied on disable.
        /// </summary>
        private Dictionary<int, float> _animator = new Dictionary<int, float>();

        private PortraitSkill_Dll _current;

        public AvatarData mainBone
        {
            get { return _mainBone; }
            set
            {
                _mainBone = value;
                Invalidate(InvalidateType.Prefab);
            }
        }

        public AvatarData[] avatars
        {
            get { return _avatars; }
            set
            {
                _avatars = value;
                Invalidate(InvalidateType.Prefab);
            }
        }

        public bool disableOnlastSkillFinish
        {
            get { return _disableOnLastSkillFinished; }
            set { _disableOnLastSkillFinished = value; }
        }

        /// <summary>
        /// Each combiner is created on first enable, wraps the container the model is built under,
        /// and is reused afterwards.
        /// </summary>
        private void fetch_avatar()
        {
            if (_avatar == null)
                _avatar = new AvatarCombiner(container);
        }

        private void fetch_bone()
        {
            if (_bone == null)
                _bone = new BoneCombiner(container);
        }

        /// <summary>
        /// The combiners exist only after this runs, so ChangeRenderer and ClearChildren rely on
        /// the object having been enabled once.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            fetch_avatar();
            fetch_bone();
            _avatar.OnEnable();
            _bone.OnEnable();
        }

        /// <summary>
        /// A parameter is stored, and State is marked, only when it is new or its value changed, so
        /// repeating the same value causes no rebuild.
        /// </summary>
        private void set_animator(int anim, float val)
        {
            if (_animator.TryGetValue(anim, out var current))
            {
                if (current.Equals(val)) return;
            }

            if (_animator.ContainsKey(anim))
                _animator[anim] = val;
            else _animator.Add(anim, val);
            Invalidate(InvalidateType.State);
        }

        /// <summary>
        /// Animation slots only store a parameter value, taken from prefab.m3 under the slot's bone
        /// id. Main, bone and auxiliary slots go to the combiners, but only an exact single display
        /// value is dispatched, and a slot counts as a change only when its combiner reports one.
        /// Any change marks the prefab for rebuild and stops the current skill through Play(-1).
        /// </summary>
        public void ChangeRenderer(RenderSlot[] slots)
        {
            var isDirty = false;
            foreach (var slot in slots)
            {
                if (slot.rdisplay == RenderDisplay.DisplayAnimation)
                    set_animator(slot.bone, slot.prefab.m3);
                else if ((slot.rdisplay & (RenderDisplay.DisplayBone | RenderDisplay.DisplayAux |
                                           RenderDisplay.DisplayMain)) != 0)
                {
                    if (
                        !((slot.rdisplay == RenderDisplay.DisplayMain && _avatar.ChangeModel(slot)) ||
                          (slot.rdisplay == RenderDisplay.DisplayBone && _bone.Change(slot.bone, slot)) ||
                          (slot.rdisplay == RenderDisplay.DisplayAux && _avatar.ChangeAuxilary(slot.bone, slot))))
                        continue;
                    isDirty = true;
                }
            }

            if (isDirty)
            {
                Invalidate(InvalidateType.Prefab);
                Play(-1);
            }
        }

        public void ChangeRenderer(LuaTable tb)
        {
            // A null table is treated as an empty slot list, which changes nothing.
            ChangeRenderer(null != tb ? tb.Cast<RenderSlot[]>() : ZeroBuffer<RenderSlot>.Buffer);
        }

        public void Play()
        {
            Play(0);
        }

        public void Play(int index)
        {
            // Requesting the index already selected does nothing, so a running skill is not
            // restarted.
            if (index == _currentIndex) return;
            _currentIndex = index;
            remove_action();
            // Out-of-range indices, including -1, leave no skill selected, which only stops the
            // previous one.
            _current = index >= 0 && index < _skills.Length ? _skills[index] : null;
            play_action();
        }

        public void SetFxAt(int index, string fx)
        {
            // Out-of-range indices are ignored.
            var skill = index >= 0 && index < _skills.Length ? _skills[index] : null;
            if (skill && null != skill)
                skill.firefx = fx;
        }

        /// <summary>
        /// True only once a model has been built and no prefab rebuild is pending.
        /// </summary>
        private bool playable
        {
            get
            {
                if (_mainBone == null)
                    return false;
                return _runtime && !IsInvalidate(InvalidateType.Prefab);
            }
        }

        protected override void Draw()
        {
            // A prefab rebuild implies style and state work, so those flags are added without
            // scheduling another draw.
            if (IsInvalidate(InvalidateType.Prefab))
            {
                Invalidate(InvalidateType.Style, false);
                Invalidate(InvalidateType.State, false);
            }

            if (IsInvalidate(InvalidateType.Style) || IsInvalidate(InvalidateType.State))
                draw_style();
        }

        /// <summary>
        /// Any build already running is stopped first, so only the latest request reaches the
        /// model.
        /// </summary>
        private void draw_style()
        {
            StopCoroutine((Coroutine) _building);
            _building = build_process();
        }

        private object build_process()
        {
            // The flags are read here and passed in, so the coroutine keeps them whatever happens
            // to the cache after Draw returns.
            return StartCoroutine(build_process(IsInvalidate(InvalidateType.Prefab), IsInvalidate(InvalidateType.Style),
                IsInvalidate(InvalidateType.State)));
        }

        /// <summary>
        /// rebuildAvatar comes from Prefab, rebuildBone from Style and update_anim from State.
        /// </summary>
        private System.Collections.IEnumerator build_process(bool rebuildAvatar, bool rebuildBone, bool update_anim)
        {
            if (_mainBone == null)
                yield break;
            // The selected skill index is captured before internal_clear resets it, so that skill
            // can be replayed on the new model.
            int prev = _currentIndex;
            if (rebuildAvatar)
            {
                internal_clear();
                // The combiner's routine is stepped once per frame; the values it yields are not
                // passed on.
                var routine = _avatar.DrawModel();
                while (routine.MoveNext())
                    yield return null;
                if (!_avatar.success)
                    yield break;
                this._runtime = _avatar.model;
                if (!this._runtime)
                {
                    GlobalLogger.Error(string.Format("{0} Combine Error",
                        this.transform.GetFullPath(null)));
                    yield break;
                }

                // The new model is reset to identity under the container, so its own transform
                // adds no offset.
                var trans = this._runtime.transform;
                trans.SetParent(this.container, false);
                trans.localPosition = Vector3.zero;
                trans.localScale = Vector3.one;
                trans.localRotation = Quaternion.identity;
                GameObjectUtils.SetActive(this._runtime, true);
            }

            if (rebuildBone)
            {
                var routine = _bone.DrawModel();
                while (routine.MoveNext()) yield return null;
                if (!_bone.success) yield break;
            }

            // Without a model, neither animator parameters nor skills are applied.
            if (!_runtime) yield break;
            if (update_anim)
            {
                // Parameters go only to an active, enabled Animator found under the model.
                var anim = _runtime.GetComponentInChildren<Animator>();
                if (anim && anim.isActiveAndEnabled)
                {
                    foreach (var kv in _animator)
                        AnimatorUtils.SetParameter(anim, kv.Key, kv.Value);
                }
            }

            // Play ignores the captured index if it is still the selected one.
            if (prev != -1)
                this.Play(prev);
        }

        /// <summary>
        /// Does nothing until playable, so a skill chosen during a build is not started then.
        /// </summary>
        private void play_action()
        {
            if (_current && playable)
            {
                _current.onComplete.AddListener(on_action_complete);
                _current.StartAction(_runtime, container);
            }
        }

        /// <summary>
        /// The completion handler is unhooked before stopping, so stopping does not run it.
        /// </summary>
        private void remove_action()
        {
            if (_current)
            {
                _current.onComplete.RemoveListener(on_action_complete);
                _current.StopAction();
                _current = null;
                _currentIndex = -1;
            }
        }

        /// <summary>
        /// Clears the selection so the same index can be played again. Example: with three skills
        /// and _disableOnLastSkillFinished set, completing index 2 deactivates the GameObject.
        /// </summary>
        private void on_action_complete()
        {
            _current.onComplete.RemoveListener(on_action_complete);
            if (skillListener != null)
                skillListener.onComplete();
            var finished = _currentIndex;
            _currentIndex = -1;
            _current = null;
            if (_disableOnLastSkillFinished && finished == _skills.Length - 1)
            {
                GameObjectUtils.SetActive(gameObject, false);
            }
        }

        private void internal_clear()
        {
            remove_action();
            _runtime = null;
            _currentIndex = -1;
        }

        /// <summary>
        /// The combiner is cleared first, then the local skill and model state, then the base
        /// class's children.
        /// </summary>
        protected override void ClearChildren()
        {
            _avatar.Clear();
            internal_clear();
            base.ClearChildren();
        }

        /// <summary>
        /// Animator parameters are discarded here, so they must be set again after re-enabling.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            _avatar.OnDisable();
            _bone.OnDisable();
            this._animator.Clear();
        }
    }
}
