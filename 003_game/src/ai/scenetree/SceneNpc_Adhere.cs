/*
 * Pins the host to a bone of a target, or unpins it. With isOn, get_transform resolves targetObj
 * and, if a transform is found, attaches an Aux_PinBone using attachMode; otherwise any existing
 * Aux_PinBone is detached. The node succeeds in OnStart even when no transform is found.
 */
using game.ai.auxliliary;
using game.ai.entity;
using game.mono.data;
using game.mono.data.npc;
using pure.behavior;
using pure.database.tree;
using pure.scene.asset;
using pure.stateMachine;
using pure.utils.debug;
using UnityEngine;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_Adhere : SceneActBase
	{
		public bool isOn;

		public TargetObject targetObj;

		public string bone;

		public TransformAdhesion attachMode;

		/// <summary>
		/// A GameObject target gives its own transform. A model entity gives the named bone from
		/// its bone collection, or else the first FbxBone_Dll under an attached NpcCart_Dll, but
		/// only when that bone has the same name. Any other value, or a miss, logs an error and
		/// returns null.
		/// </summary>
		private Transform get_transform(IModelEntity host)
		{
			object val;
			if (!targetObj.TryGet(host, out val))
			{
				GlobalLogger.Error($"No target found at {targetObj} :{host.name}");
				return null;
			}

			if (val is GameObject go)
			{
				return go.transform;
			}
			Transform result = null;
			if (val is IModelEntity tg)
			{
				var tgBone = tg.boneCollection.Select(bone);
				if (!tgBone)
				{
					//maybe cart's bone
					var cart = tg.GetAttach<NpcCart_Dll>();
					if (cart)
					{
						tgBone = cart.GetComponentInChildren<FbxBone_Dll>();
						if (tgBone && tgBone.name != bone)
						{
							tgBone = null;
						}
					}
				}
				result = tgBone && tgBone!=null? tgBone.transform:null;
			}
			if (!result)
			{
				GlobalLogger.Error($"no bone found at[{targetObj} {bone} ]");
			}
			return result;
		}

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var host = input.host;
			if (isOn)
			{
				var targetTransform = get_transform(host);
				if (targetTransform)
				{
					host.Attach<Aux_PinBone>(new Aux_PinBone(targetTransform, attachMode));
				}
			}
			else
			{
				var pin = host.GetAttach<Aux_PinBone>();
				if (pin != null)
				{
					host.Detach(pin);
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
