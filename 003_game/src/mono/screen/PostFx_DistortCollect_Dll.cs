/*
 * Collects distortion planes and, on each tick, keeps the distortion effect enabled only while at
 * least one registered plane's renderer bounds lie inside the camera frustum. On enable it
 * publishes itself as the scene's distortion group, which the planes wait for before adding
 * themselves. It clears that reference on destroy only if it still points to this instance.
 */
using System.Collections.Generic;
using game.mono.mono;
using UnityEngine;


namespace game.mono.screen
{
	public abstract class PostFx_DistortCollect_Dll : TickableMono
	{
		public PostFx_Distortion_Dll distortion;

		private List<DistortPlane_Dll> _planes = new List<DistortPlane_Dll>();

		protected override void OnEnable()
		{
			base.OnEnable();
			game.manager.SceneCenter.distionGroup = this;
		}

		public void Add(DistortPlane_Dll plane)
		{
			if (!this._planes.Contains(plane)) {
				this._planes.Add(plane);
			}
		}

		public override void Tick(double now)
		{
			var distorting = has_render_content();
			if (distortion) {
				if (distorting != distortion.enabled) {
					distortion.enabled = distorting;
				}
			}
		}

		/// <summary>
		/// Frustum plane buffer reused on every check and shared by all instances.
		/// </summary>
		static readonly Plane[] plants = new Plane[6];

		private bool has_render_content()
		{
			// Uses SceneCenter.mainCamera when it is set and otherwise Camera.current. With
			// neither, nothing counts as visible.
			var cam = game.manager.SceneCenter.mainCamera ? game.manager.SceneCenter.mainCamera : Camera.current;
			if (!cam) {
				return false;
			}

			GeometryUtility.CalculateFrustumPlanes(cam, plants);

			// Walks backward so that destroyed, inactive or renderer-less planes can be removed in
			// place. It returns at the first plane whose bounds touch the frustum.
			for (var i = this._planes.Count - 1; i >= 0; i--) {
				var p = this._planes[i];
				if (!p || !p.isActiveAndEnabled) {
					this._planes.RemoveAt(i);
					continue;
				}

				var rr = p.GetRenderer();
				if (!rr) {
					this._planes.RemoveAt(i);
					continue;
				}

				if (GeometryUtility.TestPlanesAABB(plants, rr.bounds)) {
					return true;
				}
			}

			return false;
		}

		protected override void OnDestroy()
		{
			if (game.manager.SceneCenter.distionGroup == this) {
				game.manager.SceneCenter.distionGroup = null;
			}

			base.OnDestroy();
		}
	}
}
