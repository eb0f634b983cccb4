/*
 * Plays a UI sound by address on the UI audio source. It checks the source, resolves and loads the
 * clip in a coroutine, then replaces the source's clip and plays it.
 */
namespace game.manager
{
	using System.Collections;
	using pure.assetdb;
	using pure.lua;
	using pure.ui;
	using pure.utils.task;
	using UnityEngine;
	using XLua;

	[LuaNameSpace]
	[LuaCallCSharp]
	public static class SoundManager {
		[LuaNameSpace]
		public static void PlaySound(string snd) {
			var src = game.mediator.CanvasManager.uiAudioSource;
			if (!src || !src.isActiveAndEnabled) return;

			CoroutineTask.StartCoroutine(do_playsound(snd));
		}

		/// <summary>
		/// Stops silently if the address does not resolve or the asset is not present. The source
		/// is checked again before loading, and the load is polled once per frame.
		/// </summary>
		private static IEnumerator do_playsound(string snd) {
			if (!AssetUtils.AddressToPath<AudioClip>(snd, out var path)) yield break;
			
			if (!AssetUtils.Contains<AudioClip>(path)) yield break;

			var src = game.mediator.CanvasManager.uiAudioSource;
			if (!src || !src.isActiveAndEnabled) yield break;
			
			var task = AssetUtils.Load<AudioClip>(path);

			while (!task.isDone) yield return null;
			
			var asset = task.asset;
			if (asset && src && src.isActiveAndEnabled) {
				src.clip = asset;
				src.Play();
			}
		}
	}
}
