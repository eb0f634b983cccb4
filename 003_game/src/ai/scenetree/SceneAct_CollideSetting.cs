/*
 * Writes weight, collide level and orient interpolation to the host's physic object, each one only
 * when its bit is set in `mode`. A host with null physic gets no writes, but the action still
 * succeeds at once.
 */
using pure.database.tree;
using pure.behavior;
using game.ai.entity;
using System;

namespace game.ai.scenetree
{
	public sealed class SceneAct_CollideSetting : SceneActBase
	{
		/// <summary>
		/// The values are bits. A mode of 5 writes weight and orient interpolation and leaves
		/// collide level unchanged.
		/// </summary>
		[Flags]
		public enum Mode
		{
			[System.ComponentModel.Description("重量")]
			Weight = 1,
			[System.ComponentModel.Description("碰撞等级")]
			CollideLevel = 2,
			[System.ComponentModel.Description("转向插值率")]
			OrientInterpolate = 4
		}
		public Mode mode;
		public float weight;
		public int collideLevel;
		public float orientInterpolate;
		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var physic = input.host.physic;
			if(physic != null) {
				if ((mode & Mode.Weight) != 0) {
					physic.weight = weight;
				}
				if ((mode & Mode.CollideLevel) != 0) {
					physic.collideLevel = collideLevel;
				}
				if ((mode & Mode.OrientInterpolate) != 0) {
					physic.orientInterpolate = orientInterpolate;
				}
			}
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
