/*
 * OnDisabled pushes one color into every listed component that accepts a color value, and entries
 * without IValueField<Color> are skipped.
 */
using pure.ui;
using pure.refactor;
using UnityEngine;
namespace game.ui
{
    public abstract class ColorCache_Dll: MonoBehaviour
    {
        public Color color = Color.white;
        [TypeLimite(typeof(Component), typeof(IValueField<Color>))]
        public Component[] list = new Component[] { };

        protected void OnDisabled()
        {
            for(int i = 0; i < this.list.Length; i++)
            {
                var target = this.list[i] as IValueField<Color>;
                if(target != null)
                {
                    target.SetValue(this.color);
                }
            }
        }
    }
}
