/*
 * Registers the enabled light in SceneCenter.pshadow and pushes its color globally. On disable it
 * clears the slot only if the slot still holds this light.
 */
namespace game.mono.shadow
{
	using game.manager;
	using UnityEngine;

	public abstract class FakeShadowLight_Dll : MonoBehaviour
	{
		public Color color = new Color(0, 0, 0, 1);
		public float offset = 0.3F;
		protected void OnEnable()
		{
			SceneCenter.pshadow = this;
			Shader.SetGlobalColor("_FakeLightColor", color);
		}
		protected void OnDisable()
		{
			if(SceneCenter.pshadow == this)
			{
				SceneCenter.pshadow = null;
			}
		}
	} // class FakeShadowLight_Dll
} // namespace game.mono.shadow
