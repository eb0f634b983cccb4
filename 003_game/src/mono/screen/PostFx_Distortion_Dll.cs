/*
 * Distorts the camera image through a mask drawn by a hidden child camera. On enable, the child is
 * made as a copy of the render camera, set to draw into a small half-float texture and disabled,
 * so it draws only when asked. Each frame the mask is redrawn with maskShader. The source is then
 * blitted through the material with noise, mask, time factor and strength. Without a material or a
 * mask camera, the image passes through.
 */
using System;
using pure.utils.material;
using UnityEngine;
using UnityEngine.Serialization;

namespace game.mono.screen
{
	public abstract class PostFx_Distortion_Dll : PostFxBase
	{
		[Range(0, 1.0f)] [FormerlySerializedAs("DistortTimeFactor")]
		public float timeFactor = 0.15f;
		[Range(0, 0.2f)] [FormerlySerializedAs("DistortStrength")]
		public float strength = 0.01f;
		[FormerlySerializedAs("NoiseTexture")]
		public Texture noiseTex;
		[Range(1, 8)] public int sampleRate = 4;

		Camera _additionalCam;
		RenderTexture _renderTexture;
		public Shader maskShader;

		static int kDistortTimeFactor;
		static int kDistortStrength;
		static bool k_init = false;

		/// <summary>
		/// Property IDs are static and filled on the first call. Later calls return at once.
		/// </summary>
		static void init_k()
		{
			if (k_init) {
				return;
			}

			k_init = true;
			kDistortTimeFactor = Shader.PropertyToID("_DistortTimeFactor");
			kDistortStrength = Shader.PropertyToID("_DistortStrength");
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			ensure_extra_camera();

			init_k();
		}

		public void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (this.material && this._additionalCam) {
				// The mask is redrawn on every frame before the material reads it as MaskTex.
				this._additionalCam.RenderWithShader(this.maskShader, "");

				material.SetTexture(ShaderProperty.NoiseTex, this.noiseTex);
				material.SetTexture(ShaderProperty.MaskTex, this._renderTexture);
				material.SetFloat(kDistortTimeFactor, this.timeFactor);
				material.SetFloat(kDistortStrength, this.strength);

				Graphics.Blit(source, destination, material);
			}
			else {
				Graphics.Blit(source, destination);
			}
		}

		private void ensure_extra_camera()
		{
			if (!this._additionalCam) {
				var child = new GameObject("__DISTORT_MASK_CAMERA__", typeof(Camera));
				child.transform.SetParent(this.transform, false);
				child.transform.localPosition = Vector3.zero;
				child.transform.localRotation = Quaternion.identity;
				child.transform.localScale = Vector3.one;
				child.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

				this._additionalCam = child.GetComponent<Camera>();
				// Copying from renderCamera first lets the clear, depth and mask settings below
				// override the copied values.
				this._additionalCam.CopyFrom(this.renderCamera);
				this._additionalCam.clearFlags = CameraClearFlags.SolidColor;
				this._additionalCam.backgroundColor = Color.black;
				this._additionalCam.depth = this.renderCamera.depth - 1;
				// Culls to layer 19 only, so only objects on that layer reach the mask. The black
				// clear leaves the rest of the mask at zero.
				this._additionalCam.cullingMask = (1 << 19);
			}

			if (!this._renderTexture) {
				// sampleRate shifts the screen size. With sampleRate 4, a 1920x1080 screen gives a
				// 120x67 mask.
				this._renderTexture = RenderTexture.GetTemporary(UnityEngine.Screen.width >> this.sampleRate,
					UnityEngine.Screen.height >> this.sampleRate, 0, RenderTextureFormat.RHalf);
			}

			this._additionalCam.targetTexture = this._renderTexture;
			// Disabling the camera stops Unity from drawing it by itself. It draws only through
			// RenderWithShader.
			this._additionalCam.RenderWithShader(this.maskShader, "");
			this._additionalCam.enabled = false;
		}

		protected override void OnDestroy()
		{
			// The mask texture is released and the child camera destroyed before the base destroys
			// the material.
			if (this._renderTexture) {
				UnityEngine.RenderTexture.ReleaseTemporary(this._renderTexture);
				this._renderTexture = null;
			}

			if (this._additionalCam) {
				DestroyImmediate(this._additionalCam.gameObject);
				this._additionalCam = null;
			}

			base.OnDestroy();
		}
	}
}
