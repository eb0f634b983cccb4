/*
 * Loads a scene asset, with an optional extra scene, for a scene entity and reports progress
 * through slots of its load data. Callers chain SetEntity, SetScene, SetExtra and SetLoadMode,
 * then Execute, which adds the slots and calls the subclass Start. SceneLoader_Runtime loads the
 * related asset bundles first, then the extra scene, then the main scene. It sets isDone after
 * refreshing lightmap settings.
 */
#region

using System.Collections;
using game.mediator;
using pure.assetdb;
using pure.scene;
using pure.utils.debug;
using pure.utils.task;
using UnityEngine.SceneManagement;

#endregion

namespace game.scene
{
	public abstract class SceneLoader : ICoTask
	{
		protected abstract bool requireBundle { get; }

		protected abstract void Start();

		protected Asset_Scene? scene { get; private set; }

		protected Asset_Scene? extra { get; private set; }

		protected SceneEntity entity { get; private set; } = null!;

		protected SceneLoadData loadData { get; private set; } = null!;

		protected LoadSceneMode loadMode = LoadSceneMode.Additive;

		public bool isDone { get; protected set; }

		public bool error { get; protected set; }

		public float progress { get; protected set; }

		public string? errmsg { get; protected set; }

		protected SceneLoadData.Slot bundleSlot { get; private set; } = null!;

		protected SceneLoadData.Slot sceneSlot { get; private set; } = null!;

		protected SceneLoadData.Slot extraSlot { get; private set; } = null!;

		public SceneLoader SetEntity(SceneEntity value)
		{
			entity = value;
			loadData = value.loadData!;
			return this;
		}

		public SceneLoader Execute()
		{
			// Slots are added before Start so the bar's total counts them from the first frame:
			// the scene slot always, the bundle slot only when requireBundle, and the extra slot
			// only when an extra is set.
			sceneSlot = loadData.AddSlot("load_scene");
			if (requireBundle)
			{
				bundleSlot = loadData.AddSlot("load_bundle");
			}
			if (extra != null)
			{
				extraSlot = loadData.AddSlot("load_extra");
			}
			Start();
			return this;
		}

		public SceneLoader SetScene(Asset_Scene value)
		{
			scene = value;
			return this;
		}

		public SceneLoader SetExtra(Asset_Scene? value)
		{
			extra = value;
			return this;
		}

		public SceneLoader SetLoadMode(LoadSceneMode value)
		{
			loadMode = value;
			return this;
		}
	}

	public class SceneLoader_Runtime : SceneLoader
	{
		
		protected override bool requireBundle => true;
		
		protected override void Start()
		{
			CoroutineTask.StartCoroutine(load_process());
		}

		private IEnumerator load_process()
		{
			// Both scenes add their bundle needs to the entity's bundle set, which is locked
			// before loading.
			var bundles = entity.bundles!;
			scene!.FindRelativeBundleData(bundles);
			extra?.FindRelativeBundleData(bundles);
			bundles.Lock();
			AssetLoadLog.Log(entity.name, bundles, AssetLogPolicy.PrintSceneTransfer);
			var loader = bundles.Load();
			while (!loader.isDone)
			{
				bundleSlot.progress = loader.progress;
				yield return null;
			}
			// A bundle error is logged, but loading continues to the scenes.
			if (loader.error)
			{
				GlobalLogger.Error($"{entity.name} bundle load error!\r\n{loader.errmsg}");
			}
			bundleSlot.progress = 1;
			if (extra != null)
			{
				// The extra scene finishes loading before the main scene starts.
				var async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(extra.file, loadMode);
				while (!async.isDone)
				{
					extraSlot.progress = async.progress;
					yield return null;
				}
			}
			var async1 = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scene!.file, loadMode);
			while (!async1.isDone)
			{
				sceneSlot.progress = async1.progress;
				yield return null;
			}
			LightmapBake_Dll.UpdateLightmapSetting();
			// isDone is what SceneAct_LoadScene polls to finish its step.
			isDone = true;
		}
	}
}
