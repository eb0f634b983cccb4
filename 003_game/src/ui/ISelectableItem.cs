/*
 * Rendered list cell that holds its data, grid position, selection and dirty state, and hands its
 * behaviour to an IItemAction. It can be moved, scaled, layered, faded and tweened, attached to a
 * parent transform or removed from it, and redrawn at once with DrawNow.
 */
using System.Collections;
using pure.ui;
using pure.utils.events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
	public interface ISelectableItem
	{
		IItemAction itemAction { get; set; }

		bool isDirty { get; }

		void MarkDirty();

		int row { get; set; }

		int column { get; set; }

		int index { get; set; }

		void MoveTo(Vector2 position);

		void MoveTo(float x, float y);

		void SetScale(float sx, float sy);

		void SetDepth(int val);

		float alpha { get; set; }

		float depth { get; set; }

		bool selectable { get; set; }

		bool selected { get; set; }

		object data { get; set; }

		object referenceObject { get; }

		SimpleEvent<ListEvent> eventHandler { get; }

		void AddToParent(RectTransform parent);

		/// <summary>
		/// Callers that leave out autoDispose pass true.
		/// </summary>
		void RemoveFromParent(bool autoDispose = true);

		void DrawNow();

		void SetPrefab(GameObject prefab);

		Vector2 GetPreferSize();

		UIRendererBase.LayerPolicy layerPolicy { get; set; }

		bool useTween { get; set; }

		pure.utils.tween.EaseType easeType { get; set; }

		float tweenDuration { get; set; }

		/// <summary>
		/// Fade returns an IEnumerator, so it can run as a coroutine starting after the given
		/// delay.
		/// </summary>
		IEnumerator Fade(float delay, CellFade_Dll.CellInOut inout);

		UIBehaviour GetInteractiveObject();

		T GetComponentInChildren<T>();

		Transform GetTransform();

		Vector2 position { get; }

		bool rendering { get; }

		void Dispose();
	}
}
