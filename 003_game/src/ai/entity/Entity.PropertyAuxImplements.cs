/*
 * ColorSetJob sets the Color shader property: on every Renderer under a GameObject, or through an
 * entity's shader collection.
 */
using pure.utils.material;
using UnityEngine;

namespace game.ai.entity
{
	internal struct ColorSetJob
	{
		internal void Call(object obj, Color color)
		{
			if (obj is GameObject o)
			{
				Call(o, color);
				return;
			}

			// Objects that are neither a GameObject nor an IModelEntity are silently ignored.
			if (!(obj is IModelEntity m)) return;
			Call(m, color);
		}

		internal void Call(GameObject go, Color color)
		{
			var rens = go.GetComponentsInChildren<Renderer>();
			rens.SetColor(ShaderProperty.Color, color);
		}

		internal void Call(IModelEntity en, Color color)
		{
			SetShaderPropertyColorJob job = new SetShaderPropertyColorJob();
			job.Call(en, ShaderProperty.Color, color);
		}
	}
}
