/*
 * Points a VideoPlayer, either the serialized one or a sibling component, at the URL that
 * Asset_Video.URL resolves from the stored file path; this happens once in Awake, so later changes
 * to file do not reach the player.
 */
using pure.assetdb;
using pure.refactor;
using UnityEngine;
using UnityEngine.Serialization;
using XLua;

namespace game.mono.fx
{
	public abstract class MovieMaterial_Dll : MonoBehaviour
	{
		[UnityEngine.SerializeField]
		[Asset(typeof(UnityEngine.Video.VideoClip), "mp4")]
		private string _url = string.Empty;

		[BlackList]
		public string file {
			get { return _url; }
			set { _url = value; }
		}

		[UnityEngine.SerializeField]
		private UnityEngine.Video.VideoPlayer _videoPlayer;

		protected void Awake()
		{
			if (!_videoPlayer) {
				_videoPlayer = GetComponent<UnityEngine.Video.VideoPlayer>();
			}

			_videoPlayer.url = Asset_Video.URL(_url);
		}

		protected void OnDisable()
		{
			StopAllCoroutines();
		}
	}
}
