/*
 * Drop-down list in which a clickable button opens a data pane showing the items passed to
 * SetList; clicking an item stores it as selectedData and closes the pane. Opening places a
 * blocker behind the pane whose click also closes it, then tweens the pane size, the pane's
 * CanvasGroup alpha and the arrow rotation according to the fadeIn flags. Closing reverses these
 * per fadeOut and deactivates the pane either after the tweens or at once. Two events are raised:
 * a change event when the clicked data differs from the current selection, and a list event on
 * every item click. Both carry this object's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pure;
using pure.refactor;
using pure.ui;
using pure.utils.events;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;
using Object = UnityEngine.Object;

namespace game.ui
{
	public abstract class ComboList_Dll : UIBehaviour, ISelectableContainer, IUIChangable, IDataList, IEventDispatcher<string, ListEvent>, IValueField<object>
	{
		/// <summary>
		/// Combined in fadeIn and fadeOut: Height and Width tween the pane size from or to 10
		/// units, and Alpha tweens a CanvasGroup on the pane.
		/// </summary>
		[Flags]
		public enum FadeMode
		{
			Alpha = 0x01,
			Height = 0x02,
			Width = 0x04
		}

		private SimpleEvent<string> _changeEvent = new SimpleEvent<string>();

		private SimpleEvent<string, ListEvent> _listEvent = new SimpleEvent<string, ListEvent>();

		/// <summary>
		/// With autoSize on and Height in fadeIn, the open height comes from at most rowCount rows
		/// of the pane's GridLayoutAlign_Dll rather than from the pane's own height.
		/// </summary>
		public bool autoSize = true;
		public int rowCount = 10;
		[EnumFlag]
		public FadeMode fadeIn = FadeMode.Alpha | FadeMode.Height;
		[EnumFlag]
		public FadeMode fadeOut = FadeMode.Alpha | FadeMode.Height;
		/// <summary>
		/// Z angles in degrees: x is the closed rotation and y the open one; opening tweens x to y
		/// and closing tweens back.
		/// </summary>
		public Vector2 arrowRotate = new Vector2(0, -90);

		public void AddListener(Action<string> action)
		{
			_changeEvent.AddListener(action);
		}

		public void RemoveListener(Action<string> action)
		{
			_changeEvent.RemoveListener(action);
		}

		public void AddListener(Action<string, ListEvent> action)
		{
			_listEvent.AddListener(action);
		}

		public void RemoveListener(Action<string, ListEvent> action)
		{
			_listEvent.RemoveListener(action);
		}

		/// <summary>
		/// Lua callbacks are cast to the two-argument list-event delegate, so they run on every
		/// item click, not only on changes.
		/// </summary>
		public void AddListener(LuaFunction call)
		{
			_listEvent.AddListener(call.Cast<Action<string, ListEvent>>());
		}

		public void RemoveListener(LuaFunction call)
		{
			_listEvent.RemoveListener(call.Cast<Action<string, ListEvent>>());
		}

		public void RemoveAllListeners()
		{
			_listEvent.RemoveAllListeners();
			_changeEvent.RemoveAllListeners();
		}

		public bool selectable { get => true; }
		private IList<object> _datas;
		/// <summary>
		/// Keeps the given reference; the pane receives it only when the list opens.
		/// </summary>
		public void SetList(IList<object> value)
		{
			_datas = value;
		}

		public object GetDataAt(int index)
		{
            if (_datas != null && index >= 0 && index < _datas.Count)
            {
				return _datas[index];
            }
			return null;
		}

		public int length
		{
			get
			{
				if (_datas == null)
					return 0;
				return _datas.Count;
			}
		}

		/// <summary>
		/// Found with IndexOf on each read, so with duplicate entries the first match wins. The
		/// getter returns -1 when there is no list, no selection, or the selection is not in the
		/// list. An out-of-range index clears the selection, and with no list the setter does
		/// nothing.
		/// </summary>
		public int selectedIndex
		{
			get
			{
				if (_datas != null && this.selectedData != null)
				{
					return _datas.IndexOf(this.selectedData);
				}
				return -1;
			}
			set
			{
				if (_datas == null)
					return;
				if (value >= 0 && value < _datas.Count)
				{
					this.selectedData = _datas[value];
				}
				else
				{
					this.selectedData = null;
				}
			}
		}

		/// <summary>
		/// Plain storage: assigning it raises no event and does not update an open pane.
		/// </summary>
		public object selectedData { get; set; }

		[SerializeField, TypeLimite(typeof(UIBehaviour), typeof(IDataPane))]
		private UIBehaviour _pane;

		/// <summary>
		/// The serialized field accepts only UIBehaviours that implement IDataPane; the setter
		/// stores null for anything that is not a UIBehaviour.
		/// </summary>
		public IDataPane pane
		{
			get { return this._pane as IDataPane; }
			set { this._pane = value as UIBehaviour; }
		}

		[SerializeField, TypeLimite(typeof(UIBehaviour), typeof(IUIClickable))]
		private UIBehaviour _button;

		public IUIClickable button
		{
			get { return this._button as IUIClickable; }
			set { this._button = value as UIBehaviour; }
		}

		public RectTransform arrow;

		/// <summary>
		/// Hooks item and button clicks, starts with the pane inactive, and creates one tween
		/// runner each for size, alpha and arrow.
		/// </summary>
		protected override void Awake()
		{
			if (pane != null)
			{
				pane.AddListener(on_list_click);
				GameObjectUtils.SetActive(_pane.gameObject, false);
			}
			if (button != null)
			{
				button.AddListener(on_button_click);
			}
			_tween_size = new TweenRunner<Vector2Tween>();
			_tween_size.Init(this);
			_tween_alpha = new TweenRunner<FloatTween>();
			_tween_alpha.Init(this);
			_tween_arrow = new TweenRunner<FloatTween>();
			_tween_arrow.Init(this);
		}

		/// <summary>
		/// Every enable resets the arrow to its closed angle.
		/// </summary>
		protected override void OnEnable()
		{
			if (arrow)
			{
				arrow.rotation = Quaternion.Euler(new Vector3(0, 0, arrowRotate.x));
			}
		}

		/// <summary>
		/// The comparison is by reference, so clicking the already-selected item raises only the
		/// list event. Both events pass this component's name; the pane's name n only goes on to
		/// do_hide.
		/// </summary>
		void on_list_click(string n, ListEvent evt)
		{
			if (selectedData != evt.data)
			{
				this.selectedData = evt.data;
				_changeEvent.Invoke(name);
			}
			_listEvent.Invoke(name, evt);
			do_hide(n);
		}

		void on_button_click(string n)
		{
			do_show();
		}

		/// <summary>
		/// Returns without opening when no pane is assigned, the list is null or empty, or no
		/// parent Canvas exists.
		/// </summary>
		void do_show()
		{
			if (!_paneValid)
			{
				setup_pane();
				if (!_paneValid)
					return;
			}
			if (_datas == null || _datas.Count == 0)
			{
				return;
			}

			using (RecycleListVO<Canvas> vo = default(RecycleListVO<Canvas>))
			{
				List<Canvas> canvasList = vo.list;
				base.gameObject.GetComponentsInParent(false, canvasList);
				if (canvasList.Count == 0)
				{
					return;
				}
				// The first canvas returned by GetComponentsInParent only sets the blocker's
				// initial stretch; create_block then moves the blocker next to the pane.
				var rootCanvas = canvasList[0];
				// Cancel a delayed hide still pending from an earlier close, or it would
				// deactivate the pane that is opening now.
				if (_hideRoutine != null)
				{
					StopCoroutine(_hideRoutine);
					_hideRoutine = null;
				}

				this._blocker = create_block(rootCanvas);

				GameObjectUtils.SetActive(_pane.gameObject, true);
				pane.SetList(this._datas);
				pane.selectedData = selectedData;

				if ((fadeIn & FadeMode.Width) != 0 || (fadeIn & FadeMode.Height) != 0)
				{
					RectTransform rt = _pane.GetComponent<RectTransform>();
					RectTransform rt2 = _button.GetComponent<RectTransform>();
					// The height is measured once and cached, so later opens reuse it even when a
					// shrink tween has left the pane at 10.
					if (_openHeight < 0)
						_openHeight = rt.rect.height;
					// The open width always follows the button's current width.
					var sz = new Vector2(rt2.rect.width, _openHeight);
					var endSize = sz;
					if ((fadeIn & FadeMode.Height) != 0)
					{
						sz.y = 10;
						if (autoSize)
						{
							int len = Mathf.Min(this.rowCount, _datas.Count);
							GridLayoutAlign_Dll gridAlign = _pane.GetComponent<GridLayoutAlign_Dll>();
							if (!gridAlign)
							{
								Debug.LogError("auto size require GridLayoutAlign");
							}
							else
							{
								float rheight = gridAlign.rowHeight;
								float offset = gridAlign.margin.y;
								// Example: rowHeight 30, margin.y 4 and 25 items with rowCount 10
								// give 10 rows, so 30*10 + 4*9 = 336.
								rheight = rheight * len + offset * (len - 1);
								endSize.y = rheight;
							}
						}
					}
					if ((fadeIn & FadeMode.Width) != 0)
					{
						sz.x = 10;
					}
					// Each open and close tween lasts 0.15 seconds with ignoreTimeScale set.
					fade_size(sz, endSize, 0.15f);
				}
				if ((fadeIn & FadeMode.Alpha) != 0)
				{
					fade_alpha(0.0f, 1.0f, 0.15f);
				}
				if (arrow)
				{
					fade_arrow(arrowRotate.x, arrowRotate.y, 0.15f);
				}
			}
		}

		/// <summary>
		/// -1 marks that the open height has not been measured yet.
		/// </summary>
		private float _openHeight = -1f;
		private Coroutine _hideRoutine;
		private TweenRunner<Vector2Tween> _tween_size;
		private TweenRunner<FloatTween> _tween_alpha;
		private TweenRunner<FloatTween> _tween_arrow;
		private void fade_size(Vector2 start, Vector2 end, float duration)
		{
			var trunner = new Vector2Tween()
			{
				startValue = start,
				targetValue = end,
				duration = duration,
				ignoreTimeScale = true
			};
			trunner.AddOnChangedCallback(on_size_update);
			_tween_size.StartTween(trunner);
		}
		void on_size_update(Vector2 size)
		{
			RectTransform rt = _pane.GetComponent<RectTransform>();
			rt.sizeDelta = size;
		}

		void fade_alpha(float start, float end, float duration)
		{
			var trunner = new FloatTween()
			{
				startValue = start,
				targetValue = end,
				duration = duration,
				ignoreTimeScale = true
			};
			trunner.AddOnChangedCallback(on_alpha_update);
			_tween_alpha.StartTween(trunner);
		}

		void on_arrow_update(float angle)
		{
			arrow.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
		}
		void fade_arrow(float start, float end, float duration)
		{
			var trunner = new FloatTween()
			{
				startValue = start,
				targetValue = end,
				duration = duration,
				ignoreTimeScale = true
			};
			trunner.AddOnChangedCallback(on_arrow_update);
			_tween_arrow.StartTween(trunner);
		}

		/// <summary>
		/// The pane gets a CanvasGroup on first use if it has none.
		/// </summary>
		void on_alpha_update(float a)
		{
			CanvasGroup cg = get_or_add_component<CanvasGroup>(this._pane.gameObject);
			cg.alpha = a;
		}

		/// <summary>
		/// Destroys the blocker at once and starts the fade-out tweens. If any tween started and
		/// this component is active and enabled, deactivation waits 0.15 s in a coroutine;
		/// otherwise it happens immediately. Size tweens start from the pane's current rect, so a
		/// pane that is half open shrinks from where it is.
		/// </summary>
		void do_hide(string n)
		{
			if (_blocker)
			{
				DestroyImmediate(this._blocker);
			}
			bool needDelay = false;
			if ((fadeOut & FadeMode.Alpha) != 0)
			{
				needDelay = true;
				fade_alpha(1.0f, 0.00f, 0.15f);
			}
			if ((fadeOut & FadeMode.Width) != 0 || (fadeOut & FadeMode.Height) != 0)
			{
				RectTransform rt = _pane.GetComponent<RectTransform>();
				var sz = rt.rect.size;
				var endSize = sz;
				if ((fadeOut & FadeMode.Height) != 0)
				{
					endSize.y = 10;
				}
				if ((fadeOut & FadeMode.Width) != 0)
				{
					endSize.x = 10;
				}
				needDelay = true;
				fade_size(sz, endSize, 0.15f);
			}
			if (needDelay && this.isActiveAndEnabled)
			{
				_hideRoutine = StartCoroutine(delay_hideList(0.15f));
			}
			else
			{
				hide_list_now();
			}
			if (arrow)
			{
				fade_arrow(arrowRotate.y, arrowRotate.x, 0.15f);
			}
			// Focus goes back to the button when the button is a Selectable.
			if (_button is Selectable selectObj)
			{
				selectObj.Select();
			}
		}
		/// <summary>
		/// Clears the pane's data and selection before deactivating it, so the next open starts
		/// empty.
		/// </summary>
		void hide_list_now()
		{
			pane.SetList(null);
			pane.selectedData = null;
			GameObjectUtils.SetActive(_pane.gameObject, false);
		}

		IEnumerator delay_hideList(float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			hide_list_now();
		}

		/// <summary>
		/// Hides at once with no tween; the blocker is destroyed after a 0.1 s delay.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();
			if (_blocker)
			{
				Destroy(this._blocker, 0.1f);
			}
			hide_list_now();
		}

		private GameObject _blocker;
		/// <summary>
		/// The blocker is first stretched over the root canvas with zero size delta, then moved
		/// under the pane's parent while keeping its world rect. It takes the pane's old sibling
		/// index, which puts it just before the pane. Its click handler calls do_hide, so a click
		/// outside the pane closes the list.
		/// </summary>
		private GameObject create_block(Canvas rootCanvas)
		{
			GameObject go = new GameObject("__DROP_LIST_BLOCKER__");
			RectTransform rt = go.AddComponent<RectTransform>();
			RectTransform rectRoot = rootCanvas.GetComponent<RectTransform>();
			rt.SetParent(rectRoot, false);
			rt.anchorMax = Vector2.one;
			rt.anchorMin = Vector2.zero;
			rt.sizeDelta = Vector2.zero;
			int sbIndex = this._pane.transform.GetSiblingIndex();
			rt.SetParent(this._pane.transform.parent, true);
			rt.SetSiblingIndex(sbIndex);
			go.AddComponent<BlockTouch>();
			var pc = go.AddComponent<PClickable_Dll.Runtime>();
			pc.AddListener(do_hide);
			return go;
		}

		/// <summary>
		/// Set to true once a pane is found and never reset; setup_pane logs an error when _pane is
		/// missing.
		/// </summary>
		private bool _paneValid;
		private void setup_pane()
		{
			if (_paneValid)
				return;
			if (!_pane)
			{
				Debug.LogError("has no pane", this);
				return;
			}
			_paneValid = true;
		}

		internal class BlockTouch : PTouchableRect_Dll
		{
		}

		private static T get_or_add_component<T>(GameObject go) where T : Component
		{
			T comp = go.GetComponent<T>();
			if (!comp)
			{
				comp = go.AddComponent<T>();
			}
			return comp;
		}

		/// <summary>
		/// Same as assigning selectedData: no event fires.
		/// </summary>
		void IValueField<object>.SetValue(object val)
		{
			this.selectedData = val;
		}

		object IValueField<object>.GetValue()
		{
			return selectedData;
		}
	}
}
