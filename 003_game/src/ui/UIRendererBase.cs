/*
 * Gives Lua a base for reaching named children under an abstract renderRoot transform and for
 * driving their values, animations, tweens, active state and event listeners. Most path lookups go
 * through FindChild, which puts the group path built by paired BeginGroup/EndGroup calls in front
 * of the name. The typed getters and setters funnel into SetValue, GetValue, SetValutAt and
 * GetValueAt. These find an IValueField of the exact generic type on the resolved child, or on its
 * descendants when includeChild is set. If no such component exists, setters do nothing and
 * getters return the type's default value. Listener methods map an integer event type to specific
 * UI interfaces and try them in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pure.database;
using pure.ui;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.color;
using UnityEngine;
using XLua;
using pure.lua;

namespace game.ui {
	[LuaCallCSharp]
	public abstract class UIRendererBase {
		public enum LayerPolicy {
			/// <summary>
			/// 最顶层
			/// </summary>
			Top = 0,
			/// <summary>
			/// 最底层
			/// </summary>
			Buttom = 1
		}

		/// <summary>
		/// A scratch array shared by every instance. rebuild_groups reuses it and replaces it only
		/// when the group stack outgrows it, so slots past the current count may hold stale names.
		/// </summary>
		static string[] h_group_name;
		/// <summary>
		/// A stack of group names pushed by BeginGroup and popped by EndGroup.
		/// </summary>
		private List<string> _ui_groups = new List<string>();
		/// <summary>
		/// The group names joined with "/" and put in front of every FindChild path; it is empty
		/// when no group is open.
		/// </summary>
		private string _root_prefix = string.Empty;

        protected abstract Transform renderRoot { get; }

        public Transform GetTransform()
        {
            return renderRoot;
        }

		[BlackList]
		public T GetComponent<T>() where T : Component {
			return renderRoot.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : Component {
			return renderRoot.GetComponentsInChildren<T>();
		}

		[BlackList]
		public Transform this[string pname] {
			get {
				return FindChild(pname);
			}
		}
		/// <summary>
		/// Uses renderRoot.Find directly, so the group prefix is ignored and a missing child
		/// returns null without logging, unlike the FindChild-based overloads.
		/// </summary>
		public IUIElement GetUI(string pname) {
			if (this.renderRoot) {
				Transform child = this.renderRoot.Find(pname);
				if (!child) return null;
				return child.GetComponent<IUIElement>();
			}

			return null;
		}

		public Component GetUI(string pname, Type type) {
			if (this.renderRoot) {
				Transform child = this.FindChild(pname);
				if (!child) return null;
				return child.GetComponent(type);
			}

			return null;
		}

		public T GetUI<T>(string name) where T : class {
			if (this.renderRoot) {
				Transform child = this.FindChild(name);
				if (!child) return null;
				return child.GetComponent<T>();
			}


			return null;
		}

		/// <summary>
		/// The child is found without the group prefix. It is returned only if it carries the
		/// interface tied to the event type and that component is also an IUIElement. For Changed,
		/// the plain interface is tried first, then the int form, then the bool form. Any other
		/// type value returns null.
		/// </summary>
		public IUIElement GetUI(string name, int type) {
			if (this.renderRoot) {
				Transform child = this.renderRoot.Find(name);
				if (!child) return null;

				IUIElement k = null;

				switch (type) {
					case UIEventType.Click: {
							if (tryget<IUIClickable>(child, out k)) {
								return k;
							}
						}
						break;
					case UIEventType.Drag:
						if (tryget<IUIDragable>(child, out k)) {
							return k;
						}
						break;
					case UIEventType.Drop:
						if (tryget<IUIDropable>(child, out k)) {
							return k;
						}
						break;
					case UIEventType.ListClick: {
							if (tryget<IDataList>(child, out k)) {
								return k;
							}
						} break;
					case UIEventType.Changed: {
							if (tryget<IUIChangable>(child, out k)) {
								return k;
							}

							if (tryget<IUIChangable<int>>(child, out k)) {
								return k;
							}

							if (tryget<IUIChangable<bool>>(child, out k)) {
								return k;
							}


						} break;
				}

				return null;
			}

			return null;
		}

		public bool Contains(string path) {
			// Relies on Unity's implicit bool conversion and ignores the group prefix.
			return this.renderRoot && this.renderRoot.Find(path);
		}

		/// <summary>
		/// T is unconstrained, so a component found by GetComponent counts only if it also
		/// implements IUIElement.
		/// </summary>
		static bool tryget<T>(Component o, out IUIElement c) {
			T found = o.GetComponent<T>();
			if (found is IUIElement) {
				c = found as IUIElement;
				return true;
			}


			c = null;
			return false;
		}

        private void rebuild_groups()
        {
            if (_ui_groups.Count == 0)
            {
                this._root_prefix = string.Empty;
            }
            else {
                // Join takes only the first Count entries, so stale names left in a larger array
                // are ignored. For example, the stack ["main","top"] gives "main/top".
                if (h_group_name == null || h_group_name.Length < _ui_groups.Count)
                {
                    h_group_name = new string[_ui_groups.Count];
                }
                _ui_groups.CopyTo(h_group_name);
                _root_prefix = string.Join("/", h_group_name, 0, _ui_groups.Count);
            }
        }
        /// <summary>
        /// Every call must be matched by EndGroup, or later lookups keep the prefix.
        /// </summary>
        public void BeginGroup(string group)
        {
            _ui_groups.Add(group);
            rebuild_groups();
        }
        public void EndGroup()
        {
            // Popping an empty stack only logs and leaves the prefix unchanged.
            if (_ui_groups.Count == 0)
            {
                GlobalLogger.Error($"{this} end group: group is mismatch");
            }
            else {
                _ui_groups.RemoveAt(_ui_groups.Count - 1);
                rebuild_groups();
            }
        }

		/// <summary>
		/// With prefix "main/top", the name "btn" resolves to "main/top/btn", and an empty name
		/// returns the group node itself. With no prefix and an empty name, renderRoot is returned,
		/// cast to RectTransform. A path that is not found, or whose node is not a RectTransform,
		/// logs an error and yields null.
		/// </summary>
		public RectTransform FindChild(string childName) {

			if (!renderRoot) {
				GlobalLogger.Error($"{this} has not renderer");
				return null;
			}

			string absolute_path;
			if (!string.IsNullOrEmpty(_root_prefix))
			{
				if (string.IsNullOrEmpty(childName))
				{
					absolute_path = this._root_prefix;
				}
				else {
					absolute_path = this._root_prefix + "/" + childName;
				}
			}
			else {
				absolute_path = childName;
			}

            if (string.IsNullOrEmpty(absolute_path))
            {
                return renderRoot as RectTransform;
            }

			RectTransform item = renderRoot.Find(absolute_path) as RectTransform;
			if (!item) {
				GlobalLogger.Error($"[{absolute_path}] not found in {this}");
			}

			return item;
		}

		static void play_animation(Component o, string anim) {
			var animator = o.GetComponent<Animator>();
			if (animator) {
				// The Animator is enabled here because stop_animation turns it off rather than
				// stopping a state.
				animator.enabled = true;
				animator.Play(anim);
			}
		}

		public void PlayAnimation(string o, string anim) {
			RectTransform child = FindChild(o);
			if (child) {
				play_animation(child, anim);
			}
		}

		static void stop_animation(Component o) {
			var animator = o.GetComponent<Animator>();
			if (animator) {
				animator.enabled = false;
			}
		}

		public void StopAnimation(string o) {
			RectTransform child = FindChild(o);
			if (child) {
				stop_animation(child);
			}
		}

		/// <summary>
		/// Returns null if the child is missing. If the child exists but has no UITween_Dll, the
		/// component lookup's result is returned without playing anything.
		/// </summary>
		public UITween_Dll PlayTween(string o) {
			RectTransform child = FindChild(o);
			if (child) {
				UITween_Dll timer = child.GetComponent<UITween_Dll>();
				if (timer)
					timer.Play();
				return timer;
			}

			return null;
		}

		public void StopTween(string o) {
			RectTransform child = FindChild(o);
			if (child) {
				UITween_Dll timer = child.GetComponent<UITween_Dll>();
				if (timer) {
					timer.Stop();
				}
			}
		}

		public void SetActive(string o, bool val) {
			RectTransform child = FindChild(o);
			if (child && child.gameObject) {
				GameObjectUtils.SetActive(child.gameObject, val);
			}
		}

		public bool GetActive(string o) {
			RectTransform child = FindChild(o);
			// Reads activeSelf, so a child under an inactive parent can still report true. A
			// missing child gives false.
			return child && child.gameObject.activeSelf;
		}

		protected void SetValue<T>(string o, T val) {
			this.SetValue<T>(o, val, false);
		}

		/// <summary>
		/// The lookup uses the exact type T. For example, SetInt needs an IValueField&lt;int&gt;,
		/// and a component that implements only IValueField&lt;long&gt; is skipped without notice.
		/// </summary>
		protected void SetValue<T>(string o, T val, bool includeChild) {
			IValueField<T> codec = internal_getcomponent<IValueField<T>>(this.FindChild(o), includeChild);
			if (codec != null) {
				codec.SetValue(val);
			}
		}

		protected T GetValue<T>(string o) {
			return this.GetValue<T>(o, false);
		}

		/// <summary>
		/// A missing child or component gives default(T): 0 for GetInt, false for GetBool and null
		/// for GetString.
		/// </summary>
		protected T GetValue<T>(string o, bool includeChild) {
			IValueField<T> codec = internal_getcomponent<IValueField<T>>(this.FindChild(o), includeChild);
			if (codec == null)
				return default(T);
			return codec.GetValue();
		}

		/// <summary>
		/// The keyed variant needs an IValueField&lt;T0, T1&gt; and passes the key through with the
		/// value.
		/// </summary>
		protected void SetValutAt<T0, T1>(string o, T0 key, T1 val, bool includeChild) {
			IValueField<T0, T1> codec = internal_getcomponent<IValueField<T0, T1>>(this.FindChild(o), includeChild);
			if (codec != null)
				codec.SetValue(key, val);
		}

		protected void SetValutAt<T1, T2>(string o, T1 key, T2 val) {
			this.SetValutAt<T1, T2>(o, key, val, false);
		}

		protected T2 GetValueAt<T1, T2>(string o, T1 key, bool includeChild) {
			IValueField<T1, T2> codec = internal_getcomponent<IValueField<T1, T2>>(this.FindChild(o), includeChild);
			if (codec == null)
				return default(T2);
			return codec.GetValue(key);
		}

		protected T2 GetValueAt<T1, T2>(string o, T1 key) {
			return this.GetValueAt<T1, T2>(o, key, false);
		}

		public string GetColor(string o) {
			return this.GetColor(o, false);
		}

		public string GetColor(string o, bool includeChild) {
			// With no Color field, default(Color) is still converted, so callers get a string
			// rather than null.
			return ColorUtils.ColorToString(this.GetValue<Color>(o, includeChild));
		}

		public void SetColor(string o, string v, bool includeChild) {
			// The string is parsed by ColorUtils before it reaches the Color overload.
			var c = ColorUtils.StringToColor(v);

			SetColor(o, c, includeChild);
		}

		public void SetColor(string o, string v) {
			SetColor(o, v, false);
		}

		public void SetColor(string o, Color v, bool includeChild) {
			this.SetValue<Color>(o, v, includeChild);
		}

		public void SetColor(string o, Color v) {
			this.SetColor(o, v, false);
		}

		public string GetString(string o) {
			return this.GetValue<string>(o);
		}

		public void SetString(string o, string v) {
			this.SetValue<string>(o, v);
		}

		public string GetString(string o, bool includeChild) {
			return this.GetValue<string>(o, includeChild);
		}

		public void SetString(string o, string v, bool includeChid) {
			this.SetValue<string>(o, v, includeChid);
		}

		public int GetInt(string o) {
			return this.GetValue<int>(o);
		}

		public void SetInt(string o, int v) {
			this.SetValue<int>(o, v);
		}

		public int GetInt(string o, bool includeChild) {
			return this.GetValue<int>(o, includeChild);
		}

		public void SetInt(string o, int v, bool includeChild) {
			this.SetValue<int>(o, v, includeChild);
		}

		public float GetFloat(string o) {
			return this.GetValue<float>(o);
		}

		public void SetFloat(string o, float v) {
			this.SetValue<float>(o, v);
		}

		public float GetFloat(string o, bool includeChild) {
			return this.GetValue<float>(o, includeChild);
		}

		public void SetFloat(string o, float v, bool includeChild) {
			this.SetValue<float>(o, v, includeChild);
		}

		public long GetLong(string o) {
			return this.GetValue<long>(o);
		}

		public void SetLong(string o, long v) {
			this.SetValue<long>(o, v);
		}

		public long GetLong(string o, bool includeChild) {
			return this.GetValue<long>(o, includeChild);
		}

		public void SetLong(string o, long v, bool includeChild) {
			this.SetValue<long>(o, v, includeChild);
		}

		public bool GetBool(string o) {
			return this.GetValue<bool>(o);
		}

		public void SetBool(string o, bool v) {
			this.SetValue<bool>(o, v);
		}

		public bool GetBool(string o, bool includeChild) {
			return this.GetValue<bool>(o, includeChild);
		}

		public void SetBool(string o, bool v, bool includeChild) {
			this.SetValue<bool>(o, v, includeChild);
		}

		public double GetDouble(string o) {
			return this.GetValue<double>(o);
		}

		public void SetDouble(string o, double v) {
			this.SetValue<double>(o, v);
		}

		public double GetDouble(string o, bool includeChild) {
			return this.GetValue<double>(o, includeChild);
		}

		public void SetDouble(string o, double v, bool includeChild) {
			this.SetValue<double>(o, v, includeChild);
		}

		public void SetObject(string o, object v) {
			this.SetValue<object>(o, v);
		}

		public void SetObject(string o, object v, bool includeChild) {
			this.SetValue<object>(o, v, includeChild);
		}

		public object GetObject(string o) {
			return this.GetValue<object>(o);
		}

		public object GetObject(string o, bool includeChild) {
			return this.GetValue<object>(o, includeChild);
		}

		#region multiple parameter
		/// <summary>
		/// Each multi-parameter setter packs its arguments into a LuaStruct. The target must
		/// implement IValueField of that exact struct type, for example LuaStruct&lt;string,
		/// double&gt; here.
		/// </summary>
		public void SetStringDouble(string o, string arg0, double arg1) {
			var item = new LuaStruct<string, double>()
			{
				value0 = arg0,
				value1 = arg1,
			};
			this.SetValue(o, item);
		}

		public void SetStringFloat(string o, string arg0, float arg1) {
			var item = new LuaStruct<string, float>() {
				value0 = arg0,
				value1 = arg1,
			};
			this.SetValue(o, item);
		}

		public void SetIntInt(string o, int arg0, int arg1) {
			var item = new LuaStruct<int, int>() {
				value0 = arg0,
				value1 = arg1,
			};
			this.SetValue(o, item);
		}

		public void SetIntFloat(string o, int arg0, float arg1) {
			var item = new LuaStruct<int, float>() {
				value0 = arg0,
				value1 = arg1,
			};
			this.SetValue(o, item);
		}

		public void SetLongLong(string o, long arg0, long arg1) {
			var item = new LuaStruct<long, long>() {
				value0 = arg0,
				value1 = arg1,
			};
			this.SetValue(o, item);
		}

		public void SetIntDoubleFloat(string o, int arg0, double arg1, float arg2) {
			var item = new LuaStruct<int, double, float>() {
				value0 = arg0,
				value1 = arg1,
				value2 = arg2,

			};
			this.SetValue(o, item);
		}

		public void SetStringDoubleFloat(string o, string arg0, double arg1, float arg2) {
			var item = new LuaStruct<string, double, float>() {
				value0 = arg0,
				value1 = arg1,
				value2 = arg2,
			};
			this.SetValue(o, item);
		}

		/// <summary>
		/// The index is the key, so the target must implement IValueField&lt;int, string&gt;.
		/// </summary>
		public void SetStringAt(string o, int index, string val, bool includeChild) {
			this.SetValutAt(o, index, val, includeChild);
		}

		public void SetStringAt(string o, int index, string val) {
			this.SetValutAt(o, index, val);
		}

		public string GetStringAt(string o, int index, bool includeChild) {
			return this.GetValueAt<int, string>(o, index, includeChild);
		}

		public string GetStringAt(string o, int index) {
			return this.GetValueAt<int, string>(o, index);
		}

		public void SetBoolAt(string o, int index, bool val, bool includeChild) {
			this.SetValutAt(o, index, val, includeChild);
		}

		public void SetBoolAt(string o, int index, bool val) {
			this.SetValutAt(o, index, val);
		}

		public bool GetBoolAt(string o, int index, bool includeChild) {
			return this.GetValueAt<int, bool>(o, index, includeChild);
		}

		public bool GetBoolAt(string o, int index) {
			return this.GetValueAt<int, bool>(o, index);
		}

		public void SetFloatAt(string o, int index, float val, bool includeChild) {
			this.SetValutAt(o, index, val, includeChild);
		}

		public void SetFloatAt(string o, int index, float val) {
			this.SetValutAt(o, index, val);
		}

		public float GetFloatAt(string o, int index, bool includeChild) {
			return this.GetValueAt<int, float>(o, index, includeChild);
		}

		public float GetFloatAt(string o, int index) {
			return this.GetValueAt<int, float>(o, index);
		}

		public void SetIntAt(string o, int index, int val, bool includeChild) {
			this.SetValutAt(o, index, val, includeChild);
		}

		public void SetIntAt(string o, int index, int val) {
			this.SetValutAt(o, index, val);
		}

		public int GetIntAt(string o, int index, bool includeChild) {
			return this.GetValueAt<int, int>(o, index, includeChild);
		}

		public int GetIntAt(string o, int index) {
			return this.GetValueAt<int, int>(o, index);
		}

		public void SetColorAt(string o, int index, string val, bool includeChild) {
			// The colour string is parsed first, and then the keyed write targets IValueField<int,
			// Color>.
			var c = ColorUtils.StringToColor(val);

			this.SetValutAt(o, index, c, includeChild);
		}

		public void SetColorAt(string o, int index, string val) {
			this.SetColorAt(o, index, val, false);
		}

		public string GetColorAt(string o, int index, bool includeChild) {
			// A missing keyed field yields default(Color), which is still converted to a string.
			return ColorUtils.ColorToString(this.GetValueAt<int, Color>(o, index, includeChild));
		}

		public string GetColorAt(string o, int index) {
			return this.GetColorAt(o, index, false);
		}
		#endregion

		[BlackList]
		public void SetList(string comp, IList<object> val, bool includeChild) {
			IDataList list = internal_getcomponent<IDataList>(this.FindChild(comp), includeChild);
			if (list != null) {
				list.SetList(val);
			}
		}
		public void SetList(string comp, LuaTable tb, bool includeChild) {
			// A null table is replaced by the shared empty buffer, so IDataList.SetList never
			// receives null from this path.
			SetList(comp, tb == null ? ZeroBuffer<object>.Buffer : tb.Cast<object[]>(), includeChild);
		}

		public IDataPane SetPaneFactory(string comp, LuaTable factory) {
			return SetPaneFactory(comp, factory, false);
		}

		/// <summary>
		/// Wraps the Lua table in a GridFactory_Lua. It returns the pane, or null after logging
		/// when the child has no IDataPane.
		/// </summary>
		public IDataPane SetPaneFactory(string comp, LuaTable factory, bool includeChild) {
            IDataPane pane = internal_getcomponent<IDataPane>(FindChild(comp), includeChild);
			if (pane != null) {
				
				
				pane.SetFactory(new GridFactory_Lua(factory));
			}
			else {
				GlobalLogger.Error($"{comp} is not IDataPane");
			}
			return pane;
		}

		public IRangeField<float> SetFloatRange(string comp, float min, float max) {
			return SetFloatRange(comp, min, max, false);
		}

		/// <summary>
		/// Returns the range field so the caller can keep using it, or null after logging.
		/// </summary>
		public IRangeField<float> SetFloatRange(string comp, float min, float max, bool includeChild) {
			IRangeField<float> pane = internal_getcomponent<IRangeField<float>>(FindChild(comp), includeChild);
			if (pane != null) {
				pane.SetRange(min, max);
			}
			else {
				GlobalLogger.Error($"{comp} is not IDataPane");
			}
			return pane;
		}

		public void GetFloatRange(string comp, out float min, out float max) {
			// This lookup never searches descendants. When no field is found, both out values are
			// set to -1, so callers can tell a lookup failure from a real range.
			IRangeField<float> pane = internal_getcomponent<IRangeField<float>>(FindChild(comp), false);
			if (pane != null) {
				pane.GetRange(out min, out max);
			}
			else {
				min = -1;
				max = -1;
				GlobalLogger.Error($"{comp} is not IDataPane");
			}
		}


		/// <summary>
		/// A missing child returns null, and FindChild has already logged it.
		/// </summary>
		public IUIElement AddListener(string name, int eventType, LuaFunction call) {
			var go = this.FindChild(name);
			if (go)
				return internal_add_listener(go, eventType, call, false);
			return null;
		}

		public IUIElement AddListener(string name, int eventType, LuaFunction call, bool includeChild) {
			var go = this.FindChild(name);
			if (go)
				return internal_add_listener(go, eventType, call, includeChild);
			return null;
		}

		public IUIElement RemoveListener(string name, int eventType, LuaFunction call) {
			var go = this.FindChild(name);
			if (go)
				return internal_remove_listener(go, eventType, call, false);

			return null;
		}

		public IUIElement RemoveListener(string name, int eventType, LuaFunction call, bool includeChild) {
			var go = this.FindChild(name);
			if (go)
				return internal_remove_listener(go, eventType, call, includeChild);

			return null;
		}

		public IUIElement AddListener(string name, LuaFunction call) {
			return AddListener(name, call, false);
		}

		/// <summary>
		/// Adds the callback to any ILuaEvent without checking an event type. The result is null
		/// when the component is not also an IUIElement, even though the listener was still added.
		/// </summary>
		public IUIElement AddListener(string name, LuaFunction call, bool includeChild) {
			ILuaEvent item = internal_getcomponent<ILuaEvent>(FindChild(name), includeChild);
			if (item != null)
				item.AddListener(call);

			return item as IUIElement;
		}

		public IUIElement RemoveListener(string name, LuaFunction call) {
			return this.RemoveListener(name, call, false);
		}

		public IUIElement RemoveListener(string name, LuaFunction call, bool includeChild) {
			ILuaEvent item = internal_getcomponent<ILuaEvent>(FindChild(name), includeChild);
			if (item != null)
				item.RemoveListener(call);

			return item as IUIElement;
		}

        static IUIElement internal_add_listener(Transform o, int eventType, LuaFunction call, bool includeChild) {
			IUIElement item;
			// Interfaces are tried in a fixed order, and the first one found that is also an
			// IUIElement is returned. For Changed the order is int, bool, then the plain form,
			// which differs from the order in GetUI.
			switch (eventType) {
				case UIEventType.Click: {
						if (internal_add_lualistener<IUIClickable>(o, call, includeChild, out item)) {
							return item;
						}

						if (internal_add_lualistener<IUIClickable<string>>(o, call, includeChild, out item)) {
							return item;
						}
					}
					break;
				case UIEventType.Changed: {
						if (internal_add_lualistener<IUIChangable<int>>(o, call, includeChild, out item)) {
							return item;
						}

						if (internal_add_lualistener<IUIChangable<bool>>(o, call, includeChild, out item)) {
							return item;
						}

						if (internal_add_lualistener<IUIChangable>(o, call, includeChild, out item)) {
							return item;
						}
					}
					break;
				case UIEventType.Drag:
					if (internal_add_lualistener<IUIDragable>(o, call, includeChild, out item)) {
						return item;
					}
					break;
				case UIEventType.Drop:
					if (internal_add_lualistener<IUIDropable>(o, call, includeChild, out item)) {
						return item;
					}
					break;
				case UIEventType.ListClick:
					if (internal_add_lualistener<IDataList>(o, call, includeChild, out item)) {
						return item;
					}
					break;
				case UIEventType.Complete:
					if (internal_add_lualistener<IUIComplete>(o, call, includeChild, out item)) {
						return item;
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// This mirrors internal_add_listener's interface order, so a callback is removed through
		/// the same interface it was most likely added through.
		/// </summary>
		static IUIElement internal_remove_listener(Transform o, int eventType, LuaFunction call, bool includeChild) {
			IUIElement item;

			switch (eventType) {
				case UIEventType.Click: {
						if (internal_remove_lualistener<IUIClickable>(o, call, includeChild, out item)) {
							return item;
						}

						if (internal_remove_lualistener<IUIClickable<string>>(o, call, includeChild, out item)) {
							return item;
						}
					}
					break;
				case UIEventType.Changed: {
						if (internal_remove_lualistener<IUIChangable<int>>(o, call, includeChild, out item)) {
							return item;
						}

						if (internal_remove_lualistener<IUIChangable<bool>>(o, call, includeChild, out item)) {
							return item;
						}

						if (internal_remove_lualistener<IUIChangable>(o, call, includeChild, out item)) {
							return item;
						}
					}
					break;
				case UIEventType.Drag:
					if (internal_remove_lualistener<IUIDragable>(o, call, includeChild, out item)) {
						return item;
					}
					break;
				case UIEventType.Drop:
					if (internal_remove_lualistener<IUIDropable>(o, call, includeChild, out item)) {
						return item;
					}
					break;
				case UIEventType.ListClick:
					if (internal_remove_lualistener<IDataList>(o, call, includeChild, out item)) {
						return item;
					}
					break;
				case UIEventType.Complete:
					if (internal_remove_lualistener<IUIComplete>(o, call, includeChild, out item)) {
						return item;
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// The ILuaEvent constraint provides AddListener. The result is true only when the
		/// component is also an IUIElement.
		/// </summary>
		static bool internal_add_lualistener<T>(Transform o, LuaFunction call, bool includeChild, out IUIElement t) where T : class, ILuaEvent {
			T item = internal_getcomponent<T>(o, includeChild);
			if (item != null)
				item.AddListener(call);

			t = item as IUIElement;

			return t != null;
		}

		static bool internal_remove_lualistener<T>(Transform o, LuaFunction call, bool includeChild, out IUIElement t) where T : class, ILuaEvent {
			T item = internal_getcomponent<T>(o, includeChild);
			if (item != null)
				item.RemoveListener(call);

			t = item as IUIElement;

			return t != null;
		}

        /// <summary>
        /// A null or destroyed transform gives default(T). The node's own components are checked
        /// first, and descendants are searched only when includeChild is set and nothing was found.
        /// </summary>
        internal static T internal_getcomponent<T>(Transform t, bool includeChild) where T : class {
            if (!t) return default(T);
            T item = t.GetComponent<T>();
            if (item == null && includeChild)
                item = t.GetComponentInChildren<T>();
            return item;

        }

    }
}
