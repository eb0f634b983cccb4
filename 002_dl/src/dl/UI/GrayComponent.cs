/*
 * Base for parts that gray out a graphic: each holds an on/off flag and alters the material the
 * graphic renders with.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dl.UI
{
    public abstract class GrayComponent : UIBehaviour, IValueField<bool>, IMaterialModifier
    {
        public abstract void SetValue(bool val);

        public abstract bool GetValue();

        public abstract Material GetModifiedMaterial(Material baseMaterial);
    }
}
