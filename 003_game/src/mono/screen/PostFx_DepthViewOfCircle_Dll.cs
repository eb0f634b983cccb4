/*
 * Applies a depth-of-field style blur to the camera image. The source is downsampled and blurred
 * in two one-axis passes of pass 0. Pass 1 then blends that blur with the sharp source around
 * blurCenter. Shader property IDs are looked up once into a static holder on the first render.
 */
using UnityEngine;

namespace game.mono.screen
{
	public abstract class PostFx_DepthViewOfCircle_Dll : PostFxBase
	{
		private class IntProperty
		{
			public int blurCenter = Shader.PropertyToID("_BlurCenter");
			public int blurTex = Shader.PropertyToID("_BlurTex");
			public int lerpFactor = Shader.PropertyToID("_LerpFactor");
			public int nearFactor = Shader.PropertyToID("_NearFactor");
			public int offset = Shader.PropertyToID("_Offset");
		}


		[Range(0.001f, 5)] public float lerpFactor = 2;
		public int sampleScale = 1;
		public int downSample = 2;
		public float nearFactor = 0;
		public Vector2 blurCenter = new Vector2(0.5f, 0.5f);

		static IntProperty property;

		protected override void OnEnable()
		{
			if (!shader) {
				shader = Shader.Find("Pure/Screen/DepthViewCircle");
			}

			base.OnEnable();
		}


		protected void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			// A lerpFactor at or below 0.001 (the slider's lower end), or a material that can't be
			// built, copies the image unchanged.
			if (lerpFactor <= 0.001f || !material) {
				Graphics.Blit(source, destination);
				return;
			}

			if (property == null) {
				property = new IntProperty();
			}

			var mat = material;

			// Each step of downSample halves both sides. With downSample 2, a 1920x1080 source
			// gives 480x270 buffers.
			var buffer0 = RenderTexture.GetTemporary(source.width >> downSample, source.height >> downSample, 0,
				source.format);
			var buffer1 = RenderTexture.GetTemporary(source.width >> downSample, source.height >> downSample, 0,
				source.format);

			Graphics.Blit(source, buffer0);

			// Pass 0 runs along x and then along y, which leaves the blurred result back in
			// buffer0 for pass 1.
			mat.SetVector(property.offset, new Vector4(this.sampleScale, 0, 0, 0));
			Graphics.Blit(buffer0, buffer1, mat, 0);
			mat.SetVector(property.offset, new Vector4(0, this.sampleScale, 0, 0));
			Graphics.Blit(buffer1, buffer0, mat, 0);

			mat.SetTexture(property.blurTex, buffer0);
			mat.SetFloat(property.lerpFactor, lerpFactor);
			mat.SetFloat(property.nearFactor, nearFactor);
			var templateY = this.transform.forward.y;
			// The z component carries the negated y of this camera's forward axis.
			mat.SetVector(property.blurCenter, new Vector4(this.blurCenter.x, this.blurCenter.y, -templateY, 0));
			Graphics.Blit(source, destination, mat, 1);

			RenderTexture.ReleaseTemporary(buffer1);
			RenderTexture.ReleaseTemporary(buffer0);
		}

	}
}
