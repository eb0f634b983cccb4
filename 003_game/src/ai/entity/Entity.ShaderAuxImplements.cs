/*
 * Jobs that write shader settings into an entity's ShaderCollection. Each property job sets the
 * slot's value and type tag, then bumps its frame so the change can be detected. Unlike the
 * animator jobs, a write happens even when the value is unchanged. PlaySoundJob picks an
 * AudioSource on the entity, loads a clip and plays it once loading finishes.
 */
using pure.stateMachine;
using pure.utils.debug;
using pure.utils.material;
using pure.utils.task;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.ai.entity
{
	internal struct SetShadowCastJob
	{
		internal void Call(IModelEntity self, ShadowCastingMode value)
		{
			if (self == null)
				return;
			self.shaderCollection.main.shaderCast = value;
		}
	}

	//角色材质参数与属性设置工具
	public struct SetShaderPropertyColorJob
	{
		public void Call(IModelEntity en, int property, Color val)
		{
			if (en == null || en.isDisposed)
				return;
			var c = en.shaderCollection.main;
			var slot = c[property];
			slot.color = val;
			slot.type = ShaderPropertyType.Color;
			// The frame bump is what marks the slot as changed; it happens on every call, even
			// with the same colour.
			slot.frame++;
			c[property] = slot;
		}
	}

	//材质参数与属性设置工具
	public struct SetShaderPropertyFloatJob
	{
		public void Call(IModelEntity en, int property, float val)
		{
			if (en == null || en.isDisposed)
				return;
			Call(en.shaderCollection, property, val);
		}

		/// <summary>
		/// This overload has no null check on the collection; the entity overload guards for null
		/// and disposed entities before calling it.
		/// </summary>
		public void Call(ShaderCollection c, int property, float val)
		{
			var main = c.main;
			var slot = main[property];
			slot.floatValue = val;
			slot.type = ShaderPropertyType.Float;
			slot.frame++;
			main[property] = slot;
		}
	}

	//辅助作用的数值
	public struct SetShaderKeywordEnabledJob
	{
		internal void Call(IModelEntity en, int property, bool val)
		{
			if (en == null || en.isDisposed)
				return;
			Call(en.shaderCollection, property, val);
		}

		public void Call(ShaderCollection c, int property, bool val)
		{
			ShaderCollection.Collection main = c.main;
			var slot = main[property];
			slot.boolValue = val;
			slot.type = ShaderPropertyType.Bool;
			slot.frame++;
			main[property] = slot;
		}
	}

	internal struct PlaySoundJob
	{
		internal void Call(IModelEntity self, string srcName, string asset)
		{
			if (self == null)
				return;
			var src = get_audiosource(self, srcName);
			if (!src)
				return;
			// The coroutine runs on the chosen AudioSource itself.
			CoroutineTask.StartCoroutine(src, process(src, asset));
		}

		private static System.Collections.IEnumerator process(AudioSource src, string asset)
		{
			var loader = pure.assetdb.AssetUtils.Load<AudioClip>(asset);
			// Polls once a frame until the load finishes; if no clip results, nothing plays and
			// the source keeps its old clip.
			while (!loader.isDone)
			{
				yield return null;
			}
			var clip = loader.asset;
			if (clip)
			{
				src.clip = clip;
				src.Play();
			}
		}

		/// <summary>
		/// Returns the child AudioSource whose name matches, otherwise the first one found, or null
		/// when the entity has none.
		/// </summary>
		private static AudioSource get_audiosource(ISceneObject self, string name)
		{
			var list = self.GetComponentsInChildren<AudioSource>();
			if (list.Count == 0)
				return null;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].name == name)
					return list[i];
			}
			return list[0];
		}
	}
}
