/*
 * Defines OperationVO, a value type that carries one input operation: its code, slot, slot set,
 * frame, action, world point and source. The enum-typed fields are stored as ints and exposed
 * through typed properties. SceneIO is a static helper. It gives an entity the IO handler for the
 * chosen scene mode, and every handler gets the same shared TouchEvent. It also tests whether a
 * screen point is over UI. For clicks, it raycasts into the scene and reports the ids of any
 * interactive entities that were hit to BridgeNotify.
 */
using System;
using System.Runtime.InteropServices;
using game.manager;
using game.scene;
using pure.utils.input;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ai.entity
{
	/// <summary>
	/// Every field is a plain int, long or Vector3 in declared order, so the struct can cross the
	/// XLua bridge without boxing; the enum views below are blacklisted from Lua and only convert
	/// to and from these ints.
	/// </summary>
	[XLua.LuaCallCSharp, XLua.GCOptimize, StructLayout(LayoutKind.Sequential)]
	public struct OperationVO
	{
		public int code;
		public int slot;
		public int slotSet;
		public long frame;
		public int action;
		public Vector3 world;
		public int source;

		[XLua.BlackList]
		public OperationSource opsource
		{
			get { return (OperationSource) source; }
			set { source = (int) value; }
		}

		[XLua.BlackList]
		public OperationCode opcode
		{
			get { return (OperationCode) code; }
			set { code = (int) value; }
		}

		[XLua.BlackList]
		public IOAction io
		{
			get { return (IOAction) action; }
			set { action = (int) value; }
		}

		/// <summary>
		/// An operation stays alive up to and including its own frame: with frame 10, current
		/// frames 9 and 10 return true and 11 returns false.
		/// </summary>
		[XLua.BlackList]
		public bool Alive(long currentFrame)
		{
			return currentFrame - frame <= 0;
		}

		/// <summary>
		/// Delegates to ==, so frame plays no part in equality; two operations that differ only in
		/// frame compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is OperationVO && (OperationVO) obj == this;
		}

		/// <summary>
		/// The hash uses a subset of the fields compared by ==, and leaves out world and frame, so
		/// equal values always hash alike; unchecked lets the multiply by 397 wrap on overflow.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = code;
				hashCode = (hashCode*397) ^ slot;
				hashCode = (hashCode*397) ^ slotSet;
				hashCode = (hashCode*397) ^ action;
				hashCode = (hashCode*397) ^ source;
				return hashCode;
			}
		}

		/// <summary>
		/// Unity's Vector3 == is approximate, so world points that differ by a tiny amount still
		/// count as equal.
		/// </summary>
		public static bool operator ==(OperationVO lhs, OperationVO rhs)
		{
			return lhs.code == rhs.code &&
				   lhs.slot == rhs.slot &&
				   lhs.slotSet == rhs.slotSet &&
				   lhs.action == rhs.action &&
				   lhs.world == rhs.world &&
				   lhs.source == rhs.source;
		}

		public static bool operator !=(OperationVO lhs, OperationVO rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// 操作数，应小于255.
		/// </summary>
		public static readonly int SIZE = Enum.GetValues(typeof (OperationCode)).Length;

		/// <summary>
		/// Only None, Move, Fire, Locate and LocateEnd are formatted; any other opcode makes
		/// ToString throw, so a new OperationCode needs its own case here.
		/// </summary>
		public override string ToString()
		{
			switch (this.opcode)
			{
				case OperationCode.None:
					return string.Format("Op{0}[{1}]()", this.opcode, frame);
				case OperationCode.Move:
					return string.Format("Op{0}[{1}]({2}, {3})", this.opcode, frame, this.io, this.world);
				case OperationCode.Fire:
				case OperationCode.Locate:
				case OperationCode.LocateEnd:
					return string.Format("Op{0}[{1}]({2}, {3},{4}, {5})", this.opcode, frame, this.io, this.slot, this.slotSet, this.world);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// 玩家输入解析
	/// </summary>
	public static class SceneIO
	{

		public static bool locked { get; set; }

		public static bool sceneReady
		{
			get { return SceneManager.ready; }
		}

		// 判断是否点击到UI
		public static bool IsOverUI()
		{
			// A destroyed or absent EventSystem converts to false, which yields false rather than
			// an exception.
			var system = EventSystem.current;
			return system && system.IsPointerOverGameObject();
		}

		// 判断是否点击到UI
		public static bool IsOverUI(Vector2 screen)
		{
			if (!EventSystem.current)
				return false;
			// Any result from any registered raycaster counts as over UI; the pooled list is
			// disposed once the count is read.
			using (RecycleListVO<RaycastResult> results = new RecycleListVO<RaycastResult>())
			{
				var evt = new PointerEventData(EventSystem.current) {position = screen};
				EventSystem.current.RaycastAll(evt, results.list);
				return results.list.Count > 0;
			}
		}

		/// <summary>
		/// 设置场景IO
		/// </summary>
		public static void Init(IModelEntity host, SceneIOType io)
		{
			// The variants share the single static events instance.
			switch (io)
			{
				//移动版
				case SceneIOType.Default:
					host.io = new AuxIO_Phone(events);
					break;
				//点击交互版
				case SceneIOType.ClickScene:
					host.io = new AuxIO_PhoneSceneClick(events);
					break;
				case SceneIOType.Win:
					host.io = new AuxIO_Win(events);
					break;
				// An unknown SceneIOType throws and leaves host.io as it was.
				default:
					throw new ArgumentOutOfRangeException("io", io, null);
			}
		}

		/// <summary>
		/// Created once when the class initialises and never replaced, so every handler built by
		/// Init shares one TouchEvent.
		/// </summary>
		public static TouchEvent events { get; } = new TouchEvent();

		internal static void ClickEntity(Vector2 screen)
		{
			// Falls back to Camera.main when the scene camera is missing or destroyed; a camera
			// with a NaN projection would give an invalid ray, so the click is dropped.
			var cam = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main;
			if (!cam || cam.projectionMatrix.IsNaN())
			{
				return;
			}

			var ray = cam.ScreenPointToRay(screen);
			// Hits are limited to 1000 units and to the given layer mask.
			RaycastHit[] raycastHits = Physics.RaycastAll(ray, 1000.0f, 98304);
			using (RecycleListVO<long> list = new RecycleListVO<long>())
			{
				for (int i = 0; i < raycastHits.Length; i++)
				{
					var collider = raycastHits[i].collider;
					// The entity is found by walking up from the collider to an IEntityRetriver.
					// The followed entity and non-interactive entities are skipped, and an entity
					// hit through several colliders is added once for each of them.
					IModelEntity entity = collider.GetComponentInParent<IEntityRetriver>()?.entity;
					if (entity != null && entity != SceneCenter.followTarget && entity.interactive)
					{
						list.list.Add(entity.id);
					}
				}
				// Nothing is reported when no entity qualified; ids keep the order RaycastAll
				// returned them in.
				if (list.list.Count > 0)
				{
					game.lua.BridgeNotify.NotifyClickEntity(list.list.ToArray(), screen);
				}
			}
		}
	}

}
