/*
 * Base types for components that set or read values by key. ArrayValue_Dll forwards a keyed value
 * to the element at that index when the element implements IValueField<T>. Its keyless SetValue
 * sends the value to every such element. GroupActive_Dll maps each key to a GameObject and the
 * value to its active state. Out-of-range keys are ignored on set and read back as the default.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
	public abstract class GroupValue_Dll<T1, T2> : UIBehaviour, IValueField<T1, T2>
	{
		public abstract void SetValue(T1 key, T2 val);
		public abstract T2 GetValue(T1 key);
	}

	public abstract class ArrayValue_Dll<T> : GroupValue_Dll<int,T>, IValueField<T>
	{
		public override void SetValue(int key, T val)
		{
			if (key < 0 || key >= elements.Length)
				return;
			var setter = elements[key] as IValueField<T>;
			if (setter != null)
			{
				setter.SetValue(val);
			}
		}

		public override T GetValue(int key)
		{
			if (key >= 0 && key < elements.Length)
			{
				var setter = elements[key] as IValueField<T>;
				if (setter != null)
				{
					return setter.GetValue();
				}
			}
			return default(T);
		}

		void IValueField<T>.SetValue(T val)
		{
			for(int i=0;i<elements.Length;i++)
			{
				var setter = elements[i] as IValueField<T>;
				if (setter != null)
				{
					setter.SetValue(val);
				}
			}
		}

		/// <summary>
		/// Reading one value for the whole group always gives default(T).
		/// </summary>
		T IValueField<T>.GetValue()
		{
			return default(T);
		}

		public Component[] elements = new Component[0];
	}

	public abstract class GroupActive_Dll : GroupValue_Dll<int, bool>
	{
		public GameObject[] elements = new GameObject[0];
		public override void SetValue(int key, bool val)
		{
			if (key < 0 || key >= elements.Length)
				return;
			GameObject go = elements[key];
			if (go)
			{
				pure.utils.memory.GameObjectUtils.SetActive(go, val);
			}
		}

		public override bool GetValue(int key)
		{
			if (key >= 0 && key < elements.Length)
			{
				GameObject go = elements[key];
				// Reports activeSelf, so an element under an inactive parent still reads true.
				return go && go.activeSelf;
			}
			return false;
		}
	}
}
