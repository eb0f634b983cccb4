/*
 * Runs a single-pass image effect that passes the source size, radius and resolution value to the
 * material. It copies the image unchanged when no material can be built.
 */
using UnityEngine;

namespace game.mono.screen
{
	public abstract class PostFx_Oil_Dll : PostFxBase
	{
		public float radius = 2;
		public float resolutionValue = 1;

		public void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (material) {
				material.SetInt("_Width", source.width);
				material.SetInt("_Height", source.height);
				material.SetFloat("_ResolutionValue", resolutionValue);
				material.SetFloat("_Radius", radius);

				Graphics.Blit(source, destination, material);
			}
			else {
				Graphics.Blit(source, destination);
			}
		}
	}
}
