/*
 * A Graphic3D with no render target whose enter, render, order-change and exit hooks do nothing.
 */
using UnityEngine;

namespace game.ui
{
    public abstract class UIScene3D_Dll : Graphic3D
    {
        public override GameObject renderTarget
        {
            get { return null; }
        }

        protected override void OnEnter()
        {

        }

        protected override void OnRender()
        {

        }

        public override void OnOrderChange(int v)
        {

        }

        protected override void OnExit()
        {

        }
    }
}
