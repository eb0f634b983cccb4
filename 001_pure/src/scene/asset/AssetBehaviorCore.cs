/*
 * Base component that batches redraws: subclasses call Invalidate with a type, LateUpdate calls
 * Draw at most once a frame while a draw is pending, and Draw can ask IsInvalidate to redo only
 * what changed. It starts invalidated for All with a draw pending, so the first frame draws
 * everything.
 */
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace pure.scene.asset
{
	// Changes are collected as invalidation flags and drawn once in LateUpdate; the flags are
	// cleared after Draw returns.
	public abstract class AssetBehaviorCore : MonoBehaviour
	{
		private InvalidateCache _invalidate = new InvalidateCache(InvalidateType.All);
		private bool _drawLater = true;

		protected Transform container => transform;

		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected void Invalidate(InvalidateType type, bool drawLater = true)
		{
			_invalidate.Add(type);
			// With drawLater false the flag is kept, but no draw is scheduled for it.
			if (drawLater)
				_drawLater = true;
		}

		protected bool IsInvalidate(InvalidateType type)
		{
			return _invalidate.Contains(type);
		}

		protected virtual void LateUpdate()
		{
			if (!_drawLater)
				return;
			_drawLater = false;
			Draw();
			_invalidate = new InvalidateCache();
		}

		protected abstract void Draw();

		protected virtual void ClearChildren()
		{
			for (var i = container.childCount; --i >= 0;)
				GameObjectPool.Back(container.GetChild(i).gameObject);
		}
	}
}
