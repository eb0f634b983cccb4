/*
 * HUD labels attached to entities, such as health bars, mission icons and hover text, are built on
 * LabelBase. Enter registers the label as a HudManager ticker. Each tick it runs OnUpdate, then
 * either shows the label or hides it. Showing means redrawing invalidated style, parenting to the
 * HUD panel, following a bone with smoothing, and updating decorations. Hiding gives the instance
 * back and invalidates style, so the next show rebuilds it. ILabelDeco decorations can override
 * the bone, offset, priority, layer and forced rendering, and subclasses differ in their prefab
 * naming and show conditions.
 */
using System.Collections;
using System.Collections.Generic;
using game.mono.data;
using game.ui;
using pure.stateMachine;
using pure.ui;
using pure.utils.animation;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.ai.entity
{
	/// <summary>
	/// Shown only when its decoration forces rendering; without a decoration on the prefab, it
	/// never shows.
	/// </summary>
	public class AuxLabel_Any : LabelBase
	{
		private GameObject _prefab;
		private ILabelDeco _deco;

		public AuxLabel_Any(GameObject prefab)
		{
			_prefab = prefab;
			var source = _prefab.GetComponent<ILabelDecoSource>();
			if (source != null)
			{
				_deco = source.GetDeco();
				Add(_deco);
			}
		}

		protected override void OnDraw()
		{
			if (IsInvalidate(InvalidateType.Style))
			{
				draw_style();
			}
		}

		/// <summary>
		/// Gives any previous instance back with Back before taking a new one with Get; entity must
		/// already be set, because its name is used.
		/// </summary>
		private void draw_style()
		{
			if (transform)
			{
				transform.gameObject.Back();
				transform = null;
			}
			if (!_prefab)
				return;
			var go = _prefab.Get(LifeMode.SceneLife);
			transform = go.GetComponent<RectTransform>();
			go.name = "anybar_" + entity.name;
		}

		protected override void OnEnter()
		{
		}

		protected override void OnUpdate(double now)
		{
		}

		protected override void OnExit()
		{
		}

		protected override bool shouldRender
		{
			get
			{
				if (!base.shouldRender)
					return false;
				// 强制渲染优先级
				if (_deco != null && _deco.ForceRender(this))
				{
					return true;
				}
				return false;
			}
		}
	}

	/// <summary>
	/// Shown only while the public active flag is true; the caller sets it, and the animation
	/// runner clears it when it finishes.
	/// </summary>
	public class AuxLabel_EnterAttack : LabelBase
	{
		readonly GameObject _prefab;
		IEnumerator _runner;
		public bool active;

		public AuxLabel_EnterAttack(GameObject prefab)
		{
			_prefab = prefab;
		}

		protected override void OnDraw()
		{
			if (IsInvalidate(InvalidateType.Style))
			{
				draw_style();
			}
		}

		private void draw_style()
		{
			if (transform)
			{
				transform.gameObject.Back();
			}
			if (_prefab)
			{
				var go = _prefab.Get(LifeMode.SceneLife);
				transform = go.GetComponent<RectTransform>();
				go.SetActive(true);
				go.name = "label_" + entity.name;
				// The iterator is not started as a coroutine: OnUpdate advances it one step per
				// tick.
				_runner = play_anim(go);
			}
		}
		private IEnumerator play_anim(GameObject go)
		{
			var anim = go.GetComponent<Animation>();
			if (anim)
			{
				var iterator = anim.PlayProcess(PlayMode.StopAll);
				while (iterator.MoveNext())
				{
					yield return null;
				}
				active = false;
			}
			else
			{
				// Uses unscaled time, so with no Animation the label lasts 3 real seconds
				// regardless of timeScale.
				var start = Time.unscaledTime;
				while (true)
				{
					if (Time.unscaledTime - start > 3)
						break;
					yield return null;
				}
				active = false;
			}
		}

		protected override void OnEnter()
		{
		}

		protected override void OnUpdate(double now)
		{
			if (_runner != null)
			{
				if (!_runner.MoveNext())
					_runner = null;
			}
		}

		protected override void OnExit()
		{
			active = false;
		}

		protected override bool shouldRender => base.shouldRender && active;
	}

	/// <summary>
	/// Shown while the entity is in Attack mode, or whenever its decoration forces rendering.
	/// </summary>
	public sealed class AuxLabel_HpBar : LabelBase
	{
		private GameObject _prefab;
		private ILabelDeco _deco;

		public AuxLabel_HpBar(GameObject prefab)
		{
			_prefab = prefab;
			var source = _prefab.GetComponent<ILabelDecoSource>();
			if (source != null)
			{
				_deco = source.GetDeco();
				Add(_deco);
			}
		}

		protected override void OnDraw()
		{
			if (IsInvalidate(InvalidateType.Style))
			{
				draw_style();
			}
		}

		private void draw_style()
		{
			if (transform)
			{
				transform.gameObject.Back();
				transform = null;
			}

			if (!_prefab)
				return;
			var go = _prefab.Get(LifeMode.SceneLife);
			transform = go.GetComponent<RectTransform>();
			go.name = "hpbar_" + entity.name;
		}

		protected override void OnEnter()
		{
		}

		protected override void OnUpdate(double now)
		{
		}

		protected override void OnExit()
		{
		}

		protected override bool shouldRender
		{
			get
			{
				if (!base.shouldRender)
					return false;
				// 强制渲染优先级
				if (_deco != null && _deco.ForceRender(this))
				{
					return true;
				}
				return entity.mode == ActionMode.Attack;
			}
		}
	}

	public class AuxLabel_MouseOver : SimpleLabel
	{
		public AuxLabel_MouseOver(GameObject prefab) : this(prefab, null, Color.white)
		{
		}

		public AuxLabel_MouseOver(GameObject prefab, string text, Color color) : base(prefab, text, color)
		{
		}

		/// <summary>
		/// Shown only for the entity EntityManager reports as under the mouse.
		/// </summary>
		protected override bool shouldRender
			=> base.shouldRender && entity == game.manager.EntityManager.entityUnderMouse;
	}

	public class AuxLabel_MovieClip : LabelBase
	{
		readonly GameObject _prefab;
		PMovieClip_Dll _movie;
		/// <summary>
		/// -1 means no mission symbol yet; shouldRender stays false until the entity's
		/// missionSymbol moves off -1.
		/// </summary>
		int _index = -1;

		public AuxLabel_MovieClip(GameObject prefab)
		{
			_prefab = prefab;
			var source = _prefab.GetComponent<ILabelDecoSource>();
			if (source != null)
			{
				Add(source.GetDeco());
			}
		}

		protected override void OnDraw()
		{
			if (IsInvalidate(InvalidateType.Style))
			{
				draw_style();
			}
		}

		private void draw_style()
		{
			if (transform)
			{
				transform.gameObject.Back();
			}
			if (_prefab)
			{
				var go = _prefab.Get(LifeMode.SceneLife);
				transform = go.GetComponent<RectTransform>();
				GameObjectUtils.SetActive(go, true);
				go.name = "label_" + entity.name;
				_movie = go.GetComponentInChildren<PMovieClip_Dll>();
				if (_movie)
				{
					// The cached index is applied to each new instance, because a redraw after
					// hiding builds a fresh one.
					_movie.frameIndex = _index;
				}
			}
		}

		/// <summary>
		/// Priority 1 sits above the default of 0, so lower-priority labels at the HUD bone are
		/// shifted up by this label's height.
		/// </summary>
		public override int priority => 1;

		protected override void OnEnter()
		{
		}

		protected override void OnUpdate(double now)
		{
			// For example, missionSymbol 2 sets _index to 2 and the frame to 2; a negative value
			// other than -1 updates _index but not the frame.
			if (_index != entity.missionSymbol)
			{
				_index = entity.missionSymbol;
				if (_movie && _index >= 0)
				{
					_movie.frameIndex = _index;
				}
			}
		}

		protected override void OnExit()
		{
		}

		protected override bool shouldRender => base.shouldRender && _index != -1;
	}

	//血条，任务图标等
	public abstract class LabelBase : game.ui.UIRendererBase, IHud, pure.stateMachine.IAuxGlobalTick, pure.stateMachine.IAuxiliary, pure.ticker.ITicker
	{
		public UnityEngine.RectTransform transform
		{
			get;
			protected set;
		}
		protected abstract void OnEnter();
		protected abstract void OnUpdate(double now);
		protected abstract void OnDraw();
		protected abstract void OnExit();

		public IModelEntity entity { get; private set; }
		protected override Transform renderRoot => transform;
		/// <summary>
		/// Casting to IModelEntity throws InvalidCastException for any other entity type.
		/// </summary>
		void pure.stateMachine.IAuxiliary.SetEntity(IEntity value)
		{
			entity = (IModelEntity)value;
		}

		/// <summary>
		/// SmoothDamp time for following the bone; values at or below 0.01 disable smoothing.
		/// </summary>
		public float smooth = 0.06f;
		IList<ILabelDeco> _decorates = new List<ILabelDeco>();

		public void Add(ILabelDeco deco)
		{
			_decorates.Add(deco);
		}

		public int CountDeco()
		{
			return _decorates.Count;
		}

		public void ClearDeco()
		{
			_decorates.Clear();
		}

		private pure.utils.task.InvalidateCache _invalidCache;
		/// <summary>
		/// Registers for ticks, then marks everything invalid so the first visible tick draws the
		/// style.
		/// </summary>
		void pure.stateMachine.IAuxiliary.Enter()
		{
			game.ui.HudManager.AddTicker(this);
			Invalidate();
			OnEnter();
			foreach (ILabelDeco deco in _decorates)
			{
				deco.OnEnter(this);
			}
		}

		private bool _exit;

		/// <summary>
		/// OnUpdate runs before shouldRender is checked, so subclasses can change the show
		/// condition in the same tick.
		/// </summary>
		void pure.ticker.ITicker.Tick(double now)
		{
			if (_exit)
			{
				do_exit();
				return;
			}
			if (entity == null)
				return;
			OnUpdate(now);
			if (shouldRender)
			{
				draw_now();
				add_to_manager();
				update_position();
				update_deco();
			}
			else
			{
				remove_from_manager();
			}
		}

		private void do_exit()
		{
			game.ui.HudManager.RemoveTicker(this);
			remove_from_manager();
			foreach (ILabelDeco deco in _decorates)
			{
				deco.OnExit(this);
			}
			OnExit();
		}

		void pure.stateMachine.IAuxiliary.Exit()
		{
			// The flag makes any later Tick run the exit path instead of updating.
			_exit = true;
			do_exit();
		}

		protected virtual bool shouldRender => entity != null && entity.isRendering;

		private bool _on;
		private void add_to_manager()
		{
			if (_on)
				return;
			_on = true;
			// _born makes the first tween snap straight to the target instead of sliding in from
			// an old position.
			_born = true;
			if (!transform)
				return;
			HudManager.Show(this);
			// An instance already under the panel skips re-parenting and the decorations' OnShow.
			if (transform.parent == HudManager.panel)
				return;
			transform.SetParent(HudManager.panel, false);
			GameObjectUtils.SetActive(transform.gameObject, true);
			foreach (ILabelDeco deco in _decorates)
			{
				deco.OnShow(this);
			}
		}

		/// <summary>
		/// When several decorations report a priority, the last one wins; the same rule applies to
		/// layer below.
		/// </summary>
		private int internal_priority()
		{
			int p = priority;
			foreach (ILabelDeco deco in _decorates)
			{
				if (deco.GetPriority(this, out int dead))
				{
					p = dead;
				}
			}
			return p;
		}

		private int internal_layer()
		{
			int l = layer;
			foreach (ILabelDeco deco in _decorates)
			{
				if (deco.GetLayer(this, out int dead))
					l = dead;
			}
			return l;
		}
		private void remove_from_manager()
		{
			if (!_on)
				return;
			_on = false;
			if (!transform)
				return;
			if (transform.parent == HudManager.panel)
			{
				HudManager.Hide(this);
			}
			// The instance is given back and style invalidated, so the next show draws a fresh
			// one.
			transform.gameObject.Back();
			transform = null;
			Invalidate(InvalidateType.Style);
			foreach (ILabelDeco deco in _decorates)
			{
				deco.OnHide(this);
			}
		}

		private void update_deco()
		{
			foreach (ILabelDeco deco in _decorates)
			{
				deco.OnUpdate(this);
			}
		}

		private void update_position()
		{
			if (!transform)
				return;
			// A missing or destroyed scene camera fails the type test and falls back to
			// Camera.main.
			if (!(game.manager.SceneCenter.mainCamera is Camera cam))
				cam = Camera.main;
			int bone = get_bone();
			var worldPosition = entity.boneCollection.GetSlot(bone).position;
			Vector2 anchor;
			game.ui.HudManager.TranslateToCanvas(cam.WorldToScreenPoint(worldPosition), out anchor);
			// An offset from a decoration replaces stacking; only labels on the HUD bone with no
			// such offset stack by priority.
			if (get_offset(out var offset))
			{
				anchor += offset;
			}
			else if (bone == HUD)
			{
				anchor.y += get_dynamic_offset();
			}
			anchor = tween(anchor);
			transform.anchoredPosition = anchor;
		}

		Vector3 _velocity;
		Vector3 _position;
		bool _born;

		Vector2 tween(Vector2 anchor)
		{
			if (smooth <= 0.01f)
				return anchor;
			if (_born)
			{
				_position = anchor;
				_born = false;
				return anchor;
			}

			// _position keeps the last smoothed point and _velocity carries between ticks, so they
			// belong to one label.
			_position = Vector3.SmoothDamp(_position, anchor, ref _velocity, smooth);
			return _position;
		}

		bool get_offset(out Vector2 o)
		{
			foreach (ILabelDeco deco in _decorates)
			{
				if (deco.GetOffset(this, out var offset))
				{
					o = offset;
					return true;
				}
			}
			o = default(Vector2);
			return false;
		}

		static readonly int HUD = RoleBone.Hud;

		/// <summary>
		/// The first decoration that names a bone wins; otherwise the label follows the HUD bone.
		/// </summary>
		private int get_bone()
		{
			foreach (ILabelDeco deco in _decorates)
			{
				var b = deco.AttachBone(this);
				if (!string.IsNullOrEmpty(b))
					return RoleBone.Hash(b);
			}
			return HUD;
		}

		// 根据优先级，动态偏移，实现需求;目前只比较hud的优先级
		float get_dynamic_offset()
		{
			float offset = 0;
			int my_priority = internal_priority();
			for (int i = 0; i < entity.countAttaches; i++)
			{
				var liber = entity.GetAttachAt(i) as LabelBase;
				if (liber == null || liber.get_offset(out var dead))
					continue;
				int liber_priority = liber.internal_priority();
				if (my_priority < liber_priority)
				{
					offset += liber.height;
				}
			}
			return offset;
		}

		public virtual int priority => 0;

		public virtual int layer => 0;

		/// <summary>
		/// Sorting key: the viewport z of the HUD bone plus layer times 10000, so layer outweighs
		/// distance. Without a camera, the label sorts last at MaxValue.
		/// </summary>
		public float depth
		{
			get
			{
				Camera cam = game.manager.SceneCenter.mainCamera;
				if (!cam)
					return float.MaxValue;
				var slot = entity.boneCollection.GetSlot(HUD);
				return cam.WorldToViewportPoint(slot.position).z + (this.internal_layer() * 10000f);
			}
		}

		protected void Invalidate(InvalidateType property = InvalidateType.All)
		{
			_invalidCache.Add(property);
		}

		protected bool IsInvalidate(InvalidateType property)
		{
			return _invalidCache.Contains(property);
		}
		protected bool IsInvalidate(InvalidateType arg0, InvalidateType arg1)
		{
			return _invalidCache.Contains(arg0, arg1);
		}

		public int height
		{
			get
			{
				if (!transform)
					return 0;
				return (int) transform.rect.height;
			}
		}

		/// <summary>
		/// The invalidation cache is cleared even if OnDraw throws, so a failing draw is not
		/// retried every tick.
		/// </summary>
		private void draw_now()
		{
			try
			{
				OnDraw();
			}
			finally
			{
				_invalidCache.Clear();
			}
		}
	}
}
