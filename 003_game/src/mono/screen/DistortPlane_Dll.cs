/*
 * Registers each enabled plane with the scene's distortion group so the group can test its
 * renderer bounds against the camera view. Registration waits one frame at a time until that group
 * exists.
 */
using System.Collections;
using game.manager;
using UnityEngine;

namespace game.mono.screen
{
	[RequireComponent(typeof(MeshRenderer))]
	public abstract class DistortPlane_Dll : MonoBehaviour
	{
		MeshRenderer _renderer;

		public Renderer GetRenderer()
		{
			return this._renderer;
		}


		protected void OnEnable()
		{
			this._renderer = GetComponent<MeshRenderer>();

			StartCoroutine(add_to_list());
		}

		/// <summary>
		/// Polls once per frame. The plane is added as soon as another component publishes
		/// SceneCenter.distionGroup.
		/// </summary>
		private IEnumerator add_to_list()
		{
			for (; ; ) {
				if (SceneCenter.distionGroup) {
					break;
				}

				yield return null;
			}

			SceneCenter.distionGroup.Add(this);
		}

	}
}
