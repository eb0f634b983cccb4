/*
 * Starts the additive load of the scene named in the scene's load data and waits for it. OnStart
 * builds and executes a SceneLoader_Runtime, and OnUpdate refreshes the load data each frame until
 * the loader reports isDone.
 */
#region

using System;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.core;
using pure.stateMachine.machine;
using UnityEngine.SceneManagement;

#endregion

namespace game.scene
{
	public class SceneAct_LoadScene : CpxAction
	{
		private sealed class Context : RpxContext
		{
			internal SceneLoader? loader;
			
			protected override void Clean()
			{
				loader = null;
			}
		}
		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<Context>(input);
			var scene = input.GetEntity<SceneEntity>()!;
			scene.Print("SceneAct_LoadScene OnStart");
			ctx.status = CompStatus.RUNING;
			ctx.loader = get_loader(scene);
		}

		protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			var ctx = GetContext<Context>(input);
			if (ctx.status == CompStatus.RUNING)
			{
				// Pump the bar every frame, since the loader only writes slot values.
				input.GetEntity<SceneEntity>()!.loadData.Update();
				if (ctx.loader!.isDone)
				{
					ctx.status = CompStatus.COMPLETE;
				}
			}
			return ctx.status.Get();
		}

		private static SceneLoader get_loader(SceneEntity self)
		{
			var data = self.loadData!;
			get_asset(data.scene, out var scene);
			get_asset(data.extra, out var extra);
			// Only the main scene is required; a missing extra just leaves extra null.
			if (scene == null)
			{
				throw new Exception($"scene [{data.scene}] lost");
			}
			var l = get_loader();
			// SetEntity must come first because Execute reads the entity's load data to add its
			// slots.
			return l.SetEntity(self)
				.SetExtra(extra)
				.SetScene(scene)
				.SetLoadMode(LoadSceneMode.Additive)
				.Execute();
		}

		private static SceneLoader get_loader()
		{
			return new SceneLoader_Runtime();
		}

		private static void get_asset(string? file, out pure.assetdb.Asset_Scene? asset)
		{
			// Empty or null names resolve to no asset without a lookup.
			if (string.IsNullOrEmpty(file))
			{
				asset = null;
				return;
			}

			asset = pure.assetdb.AssetDB.instance
				.SelectOne<pure.assetdb.Asset_Scene>(pure.assetdb.AssetType.Scene, file!);
		}
	}
}
