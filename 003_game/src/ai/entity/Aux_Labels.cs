/*
 * Keeps track of which kinds of label helpers are attached to a model entity, driven by label type
 * flags. AddLabel walks a list of label descriptions. For each one with a style, it attaches one
 * helper per flag kind not yet recorded, then stores the union of all flags seen so later calls
 * skip those kinds. Clear detaches every recorded kind and resets the record. SetEntity must run
 * before either call, because both go through the stored entity.
 */
using game.ai.auxliliary;
using game.mono.data.npc;
using pure.stateMachine;
using UnityEngine;
using System.Collections.Generic;

namespace game.ai.entity
{
    class Aux_Labels:IAuxiliary
    {
        private IModelEntity _entity;
        private NpcLabelType _added;

        public void AddLabel(IList<NpcLabel> labels)
        {
            // Works on a local copy that grows inside the loop, so duplicates within the same list
            // are skipped as well as kinds from earlier calls; for example, two entries both
            // flagged HudBlood attach only one HpBar.
            NpcLabelType already = _added;
            for (int i = 0; i < labels.Count; i++)
            {
                NpcLabel label = labels[i];
                // Entries whose style does not test true are ignored entirely and contribute no
                // flags.
                if (label.style)
                {
                    if ((label.type & NpcLabelType.HudBlood) != 0 && (already & NpcLabelType.HudBlood) == 0)
                    {
                        _entity.Attach(new AuxLabel_HpBar(label.style));
                    }
                    if ((label.type & NpcLabelType.MouseOverHud) != 0 && (already & NpcLabelType.MouseOverHud) == 0)
                    {
                        _entity.Attach(new AuxLabel_MouseOver(label.style));
                    }
                    if ((label.type & NpcLabelType.Mission) != 0 && (already & NpcLabelType.Mission) == 0)
                    {
                        _entity.Attach(new AuxLabel_MovieClip(label.style));
                    }
                    if ((label.type & NpcLabelType.AttackFocus) != 0 && (already & NpcLabelType.AttackFocus) == 0)
                    {
                        _entity.Attach(new Aux_AttackFocus(label.style));
                    }
                    if ((label.type & NpcLabelType.Any) != 0 && (already & NpcLabelType.Any) == 0)
                    {
                        _entity.Attach(new AuxLabel_Any(label.style));
                    }
                    // Records every flag of the label, including flags that have no attach branch
                    // above.
                    already |= label.type;
                }
            }
            // Saved only after the whole list is processed, so Clear knows every kind that may now
            // be attached.
            _added = already;
        }

        /// <summary>
        /// Detaches all helpers of each recorded kind, not just the ones this class attached, and
        /// does nothing for kinds never recorded.
        /// </summary>
        public void Clear()
        {
            if ((_added & NpcLabelType.HudBlood) != 0)
            {
                _entity.DetachAll<AuxLabel_HpBar>();
            }
            if ((_added & NpcLabelType.MouseOverHud) != 0)
            {
                _entity.DetachAll<AuxLabel_MouseOver>();
            }
            if ((_added & NpcLabelType.Mission) != 0)
            {
                _entity.DetachAll<AuxLabel_MovieClip>();
            }
            if ((_added & NpcLabelType.AttackFocus) != 0)
            {
                _entity.DetachAll<Aux_AttackFocus>();
            }
            if ((_added & NpcLabelType.EnterAttackSymbol) != 0)
            {
                _entity.DetachAll<AuxLabel_EnterAttack>();
            }
            if ((_added & NpcLabelType.Any) != 0)
            {
                _entity.DetachAll<AuxLabel_Any>();
            }
            // Resetting to no flags lets a later AddLabel attach every kind again.
            _added = 0;
        }

        public void SetEntity(IEntity entity)
        {
            // The explicit cast throws an InvalidCastException if the entity is not an
            // IModelEntity.
            _entity = (IModelEntity) entity;
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }
    }
}
