/*
 * Draws an outline around what a hidden extra camera sees. That camera renders into an offscreen
 * texture, and three passes of the base material blur it, redraw it as a mask and blend it over
 * the main image. OnEnable builds the outline material, the texture and the camera, but returns
 * early with none of them when outlineShader is unset. OnDisable destroys all three, and the next
 * OnEnable builds them again.
 */
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.mono.screen
{
	public abstract class PostFx_OcclusionOutlineCamera_Dll : PostFxBase
	{
		public float sampleScale = 1;
		public int downScale = 1;
		// material.pass[0] -> blur
		public int iteration = 2;

		public CompareFunction ztest = CompareFunction.LessEqual;
		public Color outlineColor = Color.red;
		public Shader outlineShader;
		// material.pass[1] -> render alpha image
		// material.pass[2] -> blend

		[Range(0, 10)] public float outlineStrength = 3;
		public GameObject target;

		private RenderTexture _renderTexture;
		private Material _outlineMaterial;
		private Camera _additionCamera;
		private Camera _main;

		public bool replaceShader;
		public bool showMask;

		protected override void OnEnable()
		{
			// With no outlineShader nothing is built, and OnRenderImage then copies the image
			// through because _renderTexture stays null.
			if (!this.outlineShader) {
				return;
			}

			this._main = GetComponent<Camera>();

			if (!_outlineMaterial) {
				this._outlineMaterial = new Material(this.outlineShader);
			}

			if (!this._renderTexture) {
				// ARGBHalf is chosen only when HDR is off and that format is supported; otherwise
				// the texture is ARGB32.
				var rt_format = this._main.allowHDR || !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf)
					? RenderTextureFormat.ARGB32
					: RenderTextureFormat.ARGBHalf;

				// downScale 1 halves each side, so a 1920x1080 screen gives a 960x540 texture with
				// a 24-bit depth buffer.
				this._renderTexture = new RenderTexture(Screen.width >> downScale, Screen.height >> downScale,
					24,
					rt_format) {
						hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild,
						autoGenerateMips = false,
					};
			}

			this.create_add_camera();
		}

		private void create_add_camera()
		{
			// The camera starts disabled and draws only when OnRenderImage asks. It draws into
			// _renderTexture over a fully transparent clear.
			if (!_additionCamera) {
				var child = new GameObject("__OUTLINE_CAMERA__") {hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild};
				child.transform.SetParent(this.transform, false);

				this._additionCamera = child.AddComponent<Camera>();
				this._additionCamera.enabled = false;
				// Settings are copied from the main camera first, so the target, depth mode, clear
				// and depth set below win.
				_main.CopySetting(this._additionCamera);

				this._additionCamera.targetTexture = this._renderTexture;
				this._additionCamera.depthTextureMode = DepthTextureMode.Depth;
				this._additionCamera.clearFlags = CameraClearFlags.SolidColor;
				this._additionCamera.backgroundColor = new Color(0, 0, 0, 0);
				this._additionCamera.depth = 10;
			}
		}

		protected void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (material && _renderTexture) {
				var width = source.width >> downScale;
				var height = source.height >> downScale;

				// Old contents are dropped before the redraw. With replaceShader, objects are
				// drawn with outlineShader according to their RenderTarget tag.
				this._renderTexture.DiscardContents(true, true);
				if (replaceShader) {
					_additionCamera.RenderWithShader(this.outlineShader, "RenderTarget");
				}
				else {
					_additionCamera.Render();
				}

				var buffer0 = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
				var buffer1 = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);

				// One y then one x blur of pass 0 moves the mask into buffer1. Each iteration
				// repeats that pair, so iteration 2 gives six blur passes in all.
				material.SetVector("_offsets", new Vector4(0, sampleScale, 0, 0));
				Graphics.Blit(_renderTexture, buffer0, material, 0);
				material.SetVector("_offsets", new Vector4(sampleScale, 0, 0, 0));
				Graphics.Blit(buffer0, buffer1, material, 0);

				for (var i = 0; i < this.iteration; i++) {
					buffer0.DiscardContents(true, true);
					material.SetVector("_offsets", new Vector4(0, sampleScale, 0, 0));
					Graphics.Blit(buffer1, buffer0, material, 0);
					material.SetVector("_offsets", new Vector4(sampleScale, 0, 0, 0));
					buffer1.DiscardContents(true, true);
					Graphics.Blit(buffer0, buffer1, material, 0);
				}

				material.SetTexture("_BlurTex", buffer1);

				buffer0.DiscardContents(true, true);
				// Pass 1 redraws the unblurred mask into buffer0, with the blurred copy in buffer1
				// bound as _BlurTex.
				Graphics.Blit(_renderTexture, buffer0, material, 1);

				material.SetTexture("_BlurTex", buffer0);
				material.SetFloat("_OutlineStrength", outlineStrength);
				// Pass 2 combines the source with buffer0, weighted by outlineStrength, into the
				// destination.
				Graphics.Blit(source, destination, material, 2);


				RenderTexture.ReleaseTemporary(buffer0);
				RenderTexture.ReleaseTemporary(buffer1);
			}
			else {
				Graphics.Blit(source, destination);
			}
		}

		private void release_rt()
		{
			// The camera lets go of the texture before the texture is destroyed.
			if (_additionCamera) {
				this._additionCamera.targetTexture = null;
			}

			if (this._renderTexture) {
				DestroyImmediate(_renderTexture);
				_renderTexture = null;
			}
		}

		protected void OnGUI()
		{
			if (!showMask || !_renderTexture) {
				return;
			}

			// Shows the mask 300 pixels wide with its height scaled by screen aspect. On a
			// 1920x1080 screen the height is 300*1080/1920 = 168.75.
			GUI.Box(new Rect(0, 0, 300, 300f * Screen.height / Screen.width), this._renderTexture);
		}

		/// <summary>
		/// OnEnable rebuilds the texture, the camera and the material.
		/// </summary>
		protected void OnDisable()
		{
			this.release_rt();

			// A destroyed camera tests false, so the next OnEnable creates a new one.
			if (_additionCamera) {
				DestroyImmediate(this._additionCamera.gameObject);
			}

			if (_outlineMaterial) {
				DestroyImmediate(_outlineMaterial);
				_outlineMaterial = null;
			}
		}
	}
}
