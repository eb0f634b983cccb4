/*
 * ChangeRender finds an entity by id and applies each RenderSlot in order to the entity's render
 * collection. The slot's display mode decides the target: an auxiliary bone under Main, a bone's
 * main slot, Main's own slot, or an animator weapon-mode value.
 */
using game.manager;
using pure.utils.debug;
using UnityEngine;

namespace game.ai.entity
{
	using static RoleBone;
	using static RenderDisplay;

	public struct ChangeRender
	{
		public void Call(long id, RenderSlot[] slots)
		{
			IModelEntity en = EntityManager.Find<IModelEntity>(id);
			// A missing entity only logs a warning, and no slot is applied.
			if (en == null)
			{
				GlobalLogger.Warn(string.Format("entity {0} lost", id));
				return;
			}
			var rc = en.renderCollection;
			for (int i = 0; i < slots.Length; i++)
			{
				RenderSlot slot = slots[i];
				switch ((RenderDisplay) slot.display)
				{
					case DisplayNone:
						break;
					case DisplayAux:
					{
						rc[Main][slot.bone] = slot;
						break;
					}
					case DisplayBone:
					{
						rc[slot.bone].main = slot;
						break;
					}
					case DisplayMain:
					{
						rc[Main].main = slot;
						break;
					}
					case DisplayAnimation:
					{
						// When m2 is zero, the animator parameter defaults to WeaponMode; m3 is
						// the int value written to it.
						int mode = slot.prefab.m2;
						if (mode == 0)
							mode = pure.utils.animation.AnimatorType.WeaponMode;
						new AnimatorSetJob().SetInt(en, mode, slot.prefab.m3);
						break;
					}
					// DisplayInstance is applied exactly like DisplayMain.
					case DisplayInstance:
					{
						rc[Main].main = slot;
						break;
					}
					default:
						// An unknown display mode throws partway through the loop, and slots
						// before it stay applied.
						throw new System.ArgumentOutOfRangeException();
				}
			}
		}
	}
}
