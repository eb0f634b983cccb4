/*
 * Small stateless jobs that write animation changes into an entity's AnimCollection. A write
 * copies the parameter slot, sets its type and value, then bumps both the slot frame and the
 * collection frame, so readers can spot a change by its frame. Play jobs are triggers with value
 * 1, routed through the set jobs. The speed job first lets every attachment that modifies speed
 * adjust the value.
 */
using pure.stateMachine;
using pure.utils.animation;
using pure.utils.debug;
using UnityEngine;
using AnimatorParameter = UnityEngine.AnimatorControllerParameterType;

namespace game.ai.entity
{
	struct AnimatorSpeedJob
	{
		/// <summary>
		/// Each attachment that is an IAnimSpeedModifier may rewrite value by ref, in attach order,
		/// so the last one has the final say.
		/// </summary>
		public void Call(IModelEntity self, float value)
		{
			if (self == null || self.isDisposed)
				return;
			for (int i = 0, len = self.countAttaches; i < len; i++)
			{
				var auxLens = self.GetAttachAt(i) as IAnimSpeedModifier;
				auxLens?.Modify(self, ref value);
			}
			var ac = self.animCollection.main;
			// Changes below 0.0001 are ignored: with speed 1.0, a request of 1.00005 leaves both
			// speed and frame unchanged.
			if (System.Math.Abs(ac.speed - value) > 0.0001)
			{
				ac.frame++;
				ac.speed = value;
			}
		}
	}

	struct AnimatorRewindJob
	{
		public void Call(IModelEntity self)
		{
			if (self == null || self.isDisposed)
				return;
			GlobalLogger.Error("NotImplementMethod");
		}
	}

	struct AnimatorPartRewindJob
	{
		public void Call(IModelEntity self, string bone)
		{
			if (self == null || self.isDisposed)
				return;
			GlobalLogger.Error("NotImplementMethod");
		}
	}

	public struct AnimatorPlayJob
	{
		/// <summary>
		/// Playing a state means firing it as a trigger with value 1 on the main collection.
		/// </summary>
		public void Call(IAnimable self, int state)
		{
			AnimatorSetJob job = new AnimatorSetJob();
			job.Call(self, state, AnimatorParameter.Trigger, 1);
		}
	}

	public struct AnimatorPartPlayJob
	{
		public void Call(IAnimable self, string bone, int state)
		{
			AnimatorPartSetJob job = new AnimatorPartSetJob();
			job.Call(self, bone, state, AnimatorParameter.Trigger, 1);
		}
	}

	public struct AnimatorSetJob
	{
		/// <summary>
		/// Returns this so calls can be chained; the Set helpers below return a fresh default job,
		/// which is the same thing because the struct has no fields.
		/// </summary>
		public AnimatorSetJob Call(IAnimable self, int property, AnimatorParameter type, float val)
		{
			intenal_call(self, property, type, val);
			return this;
		}

		public AnimatorSetJob Call(AnimCollection ac, int property, AnimatorParameter type, float val)
		{
			intenal_call(ac.main, property, type, val);
			return this;
		}

		public AnimatorSetJob Call(AnimCollection.Collection ac, int property, AnimatorParameter type, float val)
		{
			intenal_call(ac, property, type, val);
			return this;
		}

		// 调动动画机属性
		private static void intenal_call(
			AnimCollection.Collection main, int property, AnimatorParameter type, float val)
		{
			var slot = main[property];
			var cpy = slot;
			cpy.type = type;
			cpy.value = val;
			// 非强制值，如果没有改变则不进行设置
			if (!AnimatorType.IsMandatory(property))
			{
				if (type == AnimatorParameter.Float || type == AnimatorParameter.Int || type == AnimatorParameter.Bool)
				{
					if (cpy == slot)
						return;
				}
			}
			// The slot frame is bumped before it is stored, and the collection frame after, so a
			// reader that checks the collection first then finds the changed slot.
			cpy.frame++;
			main[property] = cpy;
			main.frame++;
		}

		private static void intenal_call(
			IAnimable self, int property, AnimatorParameter type, float val)
		{
			if (self == null || self.isDisposed)
				return;
			intenal_call(self.animCollection.main, property, type, val);
		}

		public AnimatorSetJob SetInt(IAnimable self, int property, int val)
		{
			intenal_call(self, property, AnimatorParameter.Int, val);
			return new AnimatorSetJob();
		}

		public AnimatorSetJob SetBool(IAnimable self, int property, bool val)
		{
			// Bools are stored as 1 or 0 in the float value.
			intenal_call(self, property, AnimatorParameter.Bool, val ? 1 : 0);
			return new AnimatorSetJob();
		}

		public AnimatorSetJob SetFloat(IAnimable self, int property, float val)
		{
			intenal_call(self, property, AnimatorParameter.Float, val);
			return new AnimatorSetJob();
		}

		public AnimatorSetJob Trigger(IAnimable self, int property)
		{
			intenal_call(self, property, AnimatorParameter.Trigger, 1);
			return new AnimatorSetJob();
		}
	}

	public struct AnimatorPartSetJob
	{
		public void Call(IAnimable self, string bone, string property, AnimatorParameter type, float val)
		{
			if (self == null || self.isDisposed)
				return;
			// The name is hashed with Animator.StringToHash, so it must match the animator
			// parameter name exactly.
			int hash = Animator.StringToHash(property);
			Call(self, bone, hash, type, val);
		}

		/// <summary>
		/// Unlike the main-collection write, there is no mandatory list here: any unchanged Float,
		/// Int or Bool is skipped, and any type other than these three or Trigger throws.
		/// </summary>
		public void Call(IAnimable self, string bone, int property, AnimatorParameter type, float val)
		{
			if (self == null || self.isDisposed)
				return;
			var ac = self.animCollection[bone];
			var slot = ac[property];
			var cpy = slot;
			cpy.type = type;
			cpy.value = val;
			switch (type)
			{
				case AnimatorParameter.Float:
				case AnimatorParameter.Int:
				case AnimatorParameter.Bool:
				{
					if (cpy == slot)
						return;
					break;
				}
				case AnimatorParameter.Trigger:
					break;
				default:
					throw new System.ArgumentOutOfRangeException("type", type, null);
			}
			cpy.frame++;
			ac[property] = cpy;
			ac.frame++;
		}
	}

}
