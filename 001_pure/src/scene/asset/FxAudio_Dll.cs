using UnityEngine;

namespace pure.scene.asset
{
	/// <summary>
	///     播放音乐/音效的预制物
	/// </summary>
	public abstract class FxAudio_Dll : MonoBehaviour
	{
		public AudioSource audioSource;
		public float delay;
		private bool _playing;

		/// <summary>
		///     播放出效
		/// </summary>
		public void Play()
		{
			if (audioSource && audioSource.clip)
			{
				// Play takes its delay in samples at an assumed 44100 Hz rate, whatever the clip's
				// rate, e.g. 0.5 s gives 22050 samples.
				var time = (ulong) (delay * 44100);
				audioSource.Play(time);
				_playing = true;
			}
		}

		protected void OnDisable()
		{
			// Only stops a source that this component started.
			if (_playing && audioSource) audioSource.Stop();

			_playing = false;
		}
	}
}
