/*
 * Before its camera renders, it pushes the occlusion color and power into global shader
 * properties. Those globals then hold this camera's values until something sets them again.
 */
namespace game.mono.shadow
{
	using game.manager;
	using System.Runtime.CompilerServices;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	[RequireComponent(typeof(Camera))]
	public abstract class Occlusion_Dll : MonoBehaviour
	{
		public Color								color								= new Color(148 / 255F, 192 / 255F, 212 / 255F, 84 / 255F);
		[Range(1E-4F, 3F)]
		public float								power;
		protected void OnPreRender()
		{
			Shader.SetGlobalColor("_OCCLUSION_COLOR_", color);
			Shader.SetGlobalFloat("_OCCLUSION_POWER_", power);
		}
	} // class Occlusion_Dll
} // namespace game.mono.shadow
