/*
 * Drives a scene's starter component in frame-sliced batches. It waits for SceneCenter.root and
 * pre-instantiates pooled prefabs, waits for the follow target and camera controller when layers
 * are requested, then calls OnSceneStart on each awaker and optionally starts the starter's
 * action. Work is split across frames by initPoolStep and initNpcStep, and each pause writes
 * done/total into a named slot of the scene's load data. Parts already recorded in
 * scene.startedContent are skipped, so several of these actions can share the work.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using game.manager;
using game.mono.mono;
using game.mono.interfaces;
using pure.database.tree;
using pure.stateMachine.core;
using pure.stateMachine.machine;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;

#endregion

namespace game.scene
{
	public class SceneAct_InitStarter : CpxAction
	{
		public SceneStartContent content;
		public string progressSlot;
		public int initPoolStep;
		public int initNpcStep;

		/// <summary>
		/// Every start part; once startedContent equals this, SceneManager.allStarterFinished is
		/// set.
		/// </summary>
		private const SceneStartContent ALL = SceneStartContent.AwakeMono
											  | SceneStartContent.Pooling
											  | SceneStartContent.Layer
											  | SceneStartContent.Npc
											  | SceneStartContent.Action;

		protected override void OnStart(CpxInput input, CpxOutput output)
		{
			input.GetEntity<SceneEntity>()!.Print("SceneAct_InitStarter OnStart :" + content);
			GetContext<RpxProgress>(input).Start(process(input));
		}

		protected override pure.behavior.BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
		{
			return GetContext<RpxProgress>(input).MoveNext();
		}

		private IEnumerator process(CpxInput input)
		{
			var scene = input.GetEntity<SceneEntity>()!;
			var ld = scene.loadData;
			var slot = ld.AddSlot(progressSlot);
			
			scene.Print("start wait root");
			// Poll once per frame until SceneCenter.root exists, refreshing the load data
			// meanwhile.
			while (!SceneCenter.root)
			{
				ld.Update();
				yield return null;
			}
			
			scene.Print("start wait done");
			var starter = SceneCenter.root!.GetComponent<SceneStarter_Dll>();
			var requireCamera = false;
			var requireHost = false;
			// Awakers are gathered in order: awakeList, then npcs, then canvasList, and they run
			// in that order below.
			var list = new List<IAwaker>();
			var total = 0;
			// total counts pooled prefabs plus awakers before any work starts, so each batch
			// reports done as a fraction of the whole.
			if (is_valid(scene, SceneStartContent.Pooling))
			{
				total += starter!.pooling.Length;
			}
			if (is_valid(scene, SceneStartContent.AwakeMono))
			{
				list.AddRange(starter!.awakeList);
			}
			if (is_valid(scene, SceneStartContent.Npc))
			{
				list.AddRange(starter!.npcs);
			}
			if (is_valid(scene, SceneStartContent.Layer))
			{
				list.AddRange(starter!.canvasList);
				requireCamera = true;
				requireHost = true;
				
			}
			total += list.Count;
			var done = 0;
			var sinceYield = 0;
			if (is_valid(scene, SceneStartContent.Pooling))
			{
				var step = initPoolStep;
				var pooling = starter!.pooling;
				for (var i = 0; i < pooling.Length; i++)
				{
					var go = pooling[i];
					done++;
					if (go)
					{
						// Pool size is clamped to 1..3: poolSize 0 gives 1, and 5 gives 3.
						var size = Mathf.Max(1, Mathf.Min(3, starter.poolSize));
						GameObjectPool.PreInstantiate(go, LifeMode.SceneLife, size);
					}
					else
					{
						GlobalLogger.Error($"{starter.name} pooling list lost at {i}");
					}
					// sinceYield++ > step yields after step+2 items; step 3 yields every 5. sinceYield carries over
					// into the awaker loop.
					if (sinceYield++ > step)
					{
						sinceYield = 0;
						slot.progress = done / (float)total;
						ld.Update();
						yield return null;
					}
				}
			}
			// With nothing to do (total 0), progress jumps to 1 instead of dividing by zero.
			slot.progress = total > 0 ? done / (float)total : 1;
			ld.Update();
			// Layer sets both flags, so the follow target is non-null by the time the camera is
			// moved to it.
			if (requireHost)
			{
				scene.Print("start wait follower");
				while (SceneCenter.followTarget == null)
				{
					yield return null;
				}
				scene.Print("start wait follower done");
			}
			if (requireCamera)
			{
				scene.Print("start wait camCtrl");
				while (SceneCenter.camCtrl == null)
				{
					yield return null;
				}
				scene.Print("start wait camCtrl done");
				SceneCenter.camCtrl.MoveTo(SceneCenter.followTarget);
			}
			var npcStep = initNpcStep;
			for (var i = 0; i < list.Count; i++)
			{
				var awake = list[i];
				if (awake == null)
				{
					GlobalLogger.Error($"{starter!.name} awake object lost at {i}");
				}
				else
				{
					awake.OnSceneStart();
				}
				done++;
				// Same batching rule as pooling but with initNpcStep. Null entries are logged yet
				// still counted in done.
				if (sinceYield++ > npcStep)
				{
					sinceYield = 0;
					slot.progress = done / (float)total;
					ld.Update();
					yield return null;
				}
			}
			// The slot is set to 1 and one more frame passes before the action starts.
			slot.progress = 1;
			ld.Update();
			yield return null;
			if (is_valid(scene, SceneStartContent.Action))
			{
				starter!.StartAction();
			}
			// Record the parts finished here so later starters skip them through is_valid.
			scene.startedContent |= content;
			if (scene.startedContent == ALL)
			{
				SceneManager.allStarterFinished = true;
			}
		}

		/// <summary>
		/// True only when c is requested by content and not yet started; for example, content
		/// Pooling|Npc with Pooling already started runs only Npc.
		/// </summary>
		private bool is_valid(SceneEntity scene, SceneStartContent c)
		{
			return (content & c) != 0 && (scene.startedContent & c) == 0;
		}
	}
}
