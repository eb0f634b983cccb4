/*
 * Moves a runner object, either a model entity or a plain GameObject, in a straight line toward a
 * destination object plus an offset at constant speed, stepped by elapsed time. OnStart resolves
 * the runner, an optional start point and the destination into the Context, and snapshots the end
 * position. OnUpdate either snaps to the end in quick mode or advances one capped step, turns the
 * runner toward the goal and succeeds inside the threshold. With keepFollow the goal is recomputed
 * every tick from the destination's current position and facing; otherwise the snapshot is used.
 * Failure to resolve or move anything sets Failed.
 */
using System;
using pure.database.tree;
using game.ai.entity;
using game.ai.runner;
using pure.behavior;
using pure.utils.mathTools;
using UnityEngine;
using Debug = pure.utils.debug.GlobalLogger;

namespace game.ai.scenetree
{
	public sealed class SceneAct_LinearChase : SceneActBase
	{
		public TargetObject  runner;
		public TargetObject  src;
		public Vector3       srcOffset;
		public TargetObject  dst;
		public Vector3       dstOffset;
		public float         speed;
		public bool          useSelfSpeed;
		public float		 threshold;
		public OrientMode    orient;
		public bool          keepFollow;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var context = GetContext<Context>(input);
			if (!this.runner.TryGet(input.host, out context.runner))
			{
				Debug.Error("no host found");
				context.status =  CompStatus.FAILURE;
				return;
			}
			
			// When a start source resolves, the runner is first placed there; a missing source is
			// not an error and the runner starts where it stands.
			if (try_get(src, input.host, srcOffset, out var srcRunner, out var srcPos))
			{
				move_to(context.runner, srcPos);
			}
			if (!try_get(dst, input.host, dstOffset, out context.destiny, out var dstPos))
			{
				Debug.Error("no destiny found");
				context.status =  CompStatus.FAILURE;
				return;
			}

			context.endPosition = dstPos;
			// -1 marks that no tick has happened yet, so the first update uses a zero time step.
			context.updateTime  = -1d;
			context.offset      = dstOffset;
			context.thresholdSqr   = threshold.Sqr();

			// useSelfSpeed only applies when the runner is an IModelEntity; a GameObject runner
			// always uses the speed field.
			if (useSelfSpeed && context.runner is IModelEntity e) context.speed = e.speed;
			else context.speed = speed;
			context.status = CompStatus.RUNING;
		}

		private static void Quick(Context ctx)
		{
			ctx.Clear();
			ctx.status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			var context = GetContext<Context>(input);
			if (context.status == CompStatus.RUNING)
			{
				if (input.mode == ProcessMode.Quick)
				{
					quick_ctx(context);
				}
				else
				{
					update_ctx(context, input);
				}
			}
			
			if (context.status == CompStatus.RUNING && input.mode == ProcessMode.Quick)
			{
				Quick(context);
			}
			return context.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
		}

		private void quick_ctx(Context ctx)
		{
			Vector3 to;
			if (!keepFollow) to                = ctx.endPosition;
			else
			{
				if (!tryget_position(ctx.destiny, ctx.offset, out to))
				{
					ctx.status = CompStatus.FAILURE;
					return;
				}
			}
			move_to(ctx.runner, to);
			ctx.status = CompStatus.COMPLETE;
		}

		private void update_ctx(Context ctx, SceneInput input)
		{
			Vector3 to;
			if (!keepFollow) to                = ctx.endPosition;
			else
			{
				if (!tryget_position(ctx.destiny, ctx.offset, out to))
				{
					ctx.status = CompStatus.FAILURE;
					return;
				}
			}

			if (!tryget_position(ctx.runner, out var pos))
			{
				ctx.status = CompStatus.FAILURE;
				return;
			}
			var last = ctx.updateTime;
			var now  = input.now;
			// Example: previous tick at 2.0 and now 2.1 give deltatime 0.1; with the -1 marker,
			// last becomes now and deltatime is 0, so the runner does not move on that tick.
			if (last < 0) last = now;
			var deltatime = (float) (now - last);
			ctx.updateTime = now;
			var delta         = to - pos;
            // Step length is capped at the remaining distance so the runner never overshoots:
            // speed 4 and deltatime 0.1 give 0.4, but with only 0.3 left it moves 0.3 and lands on
            // the goal.
            var len           = Mathf.Min(ctx.speed * deltatime, delta.magnitude);
            delta             = delta.normalized * len;
			pos += delta;
			
			if (!move_to(ctx.runner, pos))
			{
				ctx.status = CompStatus.FAILURE;
				return;
			}

			delta = to - pos;
			var sqrMag = delta.sqrMagnitude;
			// Facing is only updated while more than 0.5 units remain (squared 0.25), so the last
			// short steps keep the previous facing.
			if (sqrMag > 0.25)
			{
				set_orient(ctx.runner, delta.normalized);
			}
			if (sqrMag <= ctx.thresholdSqr)
			{
				ctx.status = CompStatus.COMPLETE;
			}
		}

		protected override void OnPause(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			// Resetting the tick time on pause and on resume keeps the paused span out of the next
			// step, which again uses a zero time step.
			ctx.updateTime = -1;
		}

		protected override void OnResume(SceneInput input, SceneOutput output)
		{
			var ctx = GetContext<Context>(input);
			ctx.updateTime = -1;
		}

		private static bool move_to(object obj, Vector3 to)
		{
			if (obj is IModelEntity e)
			{
				e.MoveTo(to);
				return true;
			}

			if (obj is GameObject go)
			{
				go.transform.position = to;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Model entities get the computed orientation in both 2D and 3D modes; GameObjects get a
		/// yaw-only rotation in 2D mode and look along dir in 3D mode; any other mode value throws.
		/// </summary>
		private void set_orient(object obj, Vector3 dir)
		{
			if (obj is IModelEntity e)
			{
				switch (orient)
				{
					case OrientMode.None:
						break;
					case OrientMode.Orient2D:
					case OrientMode.Orient3D:
						e.orientation = dir.CalcOrientation();
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			if (obj is GameObject go)
			{
				switch (orient)
				{
					case OrientMode.None:
						break;
					case OrientMode.Orient2D:
						go.transform.rotation = Quaternion.Euler(0, dir.CalcOrientation(), 0);
						break;
					case OrientMode.Orient3D:
						go.transform.LookAt(go.transform.position + dir.normalized);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		private static bool tryget_position(object obj, out Vector3 pos)
		{
			if (obj is IModelEntity e)
			{
				pos = e.position;
				return true;
			}

			if (obj is GameObject go)
			{
				pos = go.transform.position;
				return true;
			}

			pos = Vector3.zero;
			return false;
		}
		
		/// <summary>
		/// The offset is in the object's local frame: it is rotated by the entity's orientation or
		/// the GameObject's rotation, then added to its position.
		/// </summary>
		private static bool tryget_position(object obj, Vector3 offset, out Vector3 pos)
		{
			if (obj is IModelEntity e)
			{
				pos = (offset.Rotate(e.orientation) + e.position);
				return true;
			}

			if (obj is GameObject go)
			{
				pos = go.transform.rotation * offset;
				pos += go.transform.position;
				return true;
			}

			pos = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Succeeds only if the target resolves to an entity or GameObject; otherwise pos is zero
		/// and runner holds whatever TryGet gave.
		/// </summary>
		private static bool try_get(TargetObject target, IModelEntity en, Vector3 offset, out object runner, out Vector3 pos)
		{
			if (target.TryGet(en, out runner) && tryget_position(runner, offset, out pos))
			{
				return true;
			}
			pos = Vector3.zero;
			return false;
		}

		private class Context : BTContext
		{
			internal object                                         runner;
			internal object                                         destiny;
			internal float speed;
			internal float thresholdSqr;
			internal Vector3                                        offset;
			internal double                                         updateTime;
			internal Vector3                                        endPosition;

			internal void Clear()
			{
				runner  = null;
				destiny = null;
			}

			protected override void Clean()
			{
				base.Clean();
				Clear();
			}
		}
	}
}
