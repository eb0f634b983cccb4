/*
 * Holds the per-use state of a skill controller as behaviour-tree input and reads host, source and
 * counters through the ctrl reference. Targets are narrowed in stages: SearchTarget gathers
 * entities in sight plus potentialTargets and drops those failing IsValid, CheckDodge and
 * CheckHitProof remove dodgers and immune entities, and AddToTargets records unseen ids into
 * targets and newTargets up to maxHit. FireFxOutput then fills a Lua table from the input and
 * target and passes it to BridgeSkillUtils.Fight once, keeping the result. Clone copies state so
 * another branch can run on its own, and Dispose hands workData back to root and releases
 * keyholds.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine.vo;
using game.lua;
using game.mono.data;
using game.mono.range;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.utils.memory;
using pure.utils.timeScale;
using XLua;

namespace game.ai.firefx {
	/// <summary>
	/// 技能控制器的输入参数
	/// </summary>
	public class FireFxInput : IBehaviorInput {
		/// <summary>
		/// 点型列表最小坐标间距,小于这个值就特殊处理
		/// </summary>
		public const float EPSILON = 0.0001f;

		public FireFxRoot        root;
		public IModelEntity[]    potentialTargets;   // 这个是每次用技能前都要给一份的参数
		public int               maxTargets;         // 最大可寻找目标数
		public TimeScaleType     timeScaleType;
		public IModelEntity      currentTarget;      // 由外部在timeline，update根据猎取的目标列表决定。帧事件猎取目标最遥远处那个。
		public float             bulletLife;         // 子弹的持续时间
		public int               hitCount;
		public int               hitIndex;

		public BtWorkData      workData { get; set; }
		public ProcessMode mode => ProcessMode.Normal;
		public double            now { get; set; } // 时间

		// 上次技能时间
		public double prevFireTime {
			get {
				// A value below zero means not loaded yet, so the first read fetches it and later
				// reads reuse it; Dispose resets it to -1 so the next use fetches again.
				if (_prevFireTime < 0)
					_prevFireTime = BridgeSkillUtils.GetPrevFireTime(host.id, fxSource);
				return _prevFireTime;
			}
		}

		private double _prevFireTime = -1;

		public IModelEntity presetTarget => ctrl?.presetTarget;

		// 触发火源
		public IAttackSource fxSource => ctrl?.fxSource;

		public int totalHitCount => ctrl == null ? 0 : ctrl.totalHitCount;

		public int fxIndex => ctrl == null ? 0 : ctrl.fxIndex;

		/// <summary>
		/// Zero or any negative value means no cap in AddToTargets.
		/// </summary>
		public int maxHit = -1;

		public bool bulletEliminator {
			get {
				if (ctrl == null)
					return false;

				var v = ctrl.vo;
				return v != null && v.bulletEliminator;
			}
		}

		// 数量限制
		public readonly HashSet<long>         targets     = new HashSet<long>();
		public readonly List<IModelEntity>    newTargets  = new List<IModelEntity>();
		public          KeyHold               keyholds    = new KeyHold();
		/// <summary>
		/// Unlike the other ctrl-backed members this has no null check, so ctrl must be set before
		/// host is read.
		/// </summary>
		public          IModelEntity          host        => this.ctrl.host;

		public IFireFxControl ctrl;

		/// <summary>
		/// The ids in targets are copied into dst's own set, while potentialTargets is shared by
		/// reference; newTargets is not copied, so the copy starts with no new targets.
		/// </summary>
		protected void CopyTo(FireFxInput dst) {
			dst.root             = root;
			dst.ctrl             = ctrl;
			dst.now              = now;
			dst.currentTarget    = currentTarget;
			dst._prevFireTime    = this._prevFireTime;
			dst.maxTargets       = maxTargets;
			foreach (var v in targets)
				dst.targets.Add(v);
			dst.keyholds.Copy(keyholds);
			dst.potentialTargets = potentialTargets;
			dst.hitCount         = hitCount;
			dst.hitIndex         = hitIndex;
			dst.maxHit           = maxHit;
			dst.bulletLife       = bulletLife;
		}

		public virtual FireFxInput Clone() {
			var v = new FireFxInput();
			CopyTo(v);
			return v;
		}

		public virtual void AddTimeScale(TimeScaleData val) {
			ctrl.AddTimeScale(val);
		}

		public virtual void PopTimeScale() {
			ctrl.PopTimeScale();
		}

		public virtual TimeScale GetTimeScale() {
			return ctrl.GetTimeScale(now);
		}

		/// <summary>
		/// Rejects inactive, invisible, Back and Plot entities, allows Execute mode only when
		/// isExecute is set, and finally requires the host's relation to the entity to share a bit
		/// with relation.
		/// </summary>
		public static bool IsValid(IModelEntity t, IModelEntity host, Relation relation, bool isExecute) {
			if (!t.active)
				return false;

			if (!t.visible)
				return false;

			if (t.mode == ActionMode.Back)
				return false;

			if (t.mode == ActionMode.Plot)
				return false;

			if (t.mode == ActionMode.Execute && !isExecute)
				return false;

			// 关系不匹配
			if ((host.GetRelationTo(t) & relation) == 0)
				return false;

			return true;
		}

		public void CheckDodge(List<IModelEntity> con, Relation relation) {
			if (!ctrl.enirorment.fightable)
				return;

			// Dodging is only rolled when the wanted relation includes enemies.
			if ((relation & Relation.Enemy) == 0)
				return;

			// Walks backwards so RemoveAt does not shift entries still to be checked.
			for (var i = con.Count - 1; i >= 0; i--) {
				var e = con[i];
				if (BridgeSkillUtils.CheckDodge(host.id, e.id))  // 闪避
					con.RemoveAt(i);
			}
		}

		public void CheckHitProof(IList<IModelEntity> list, Relation relation, HitSearchArea area) {
			if (!ctrl.enirorment.fightable)
				return;

			var index = list.Count;
			if (index == 0)
				return;

			var context = new HitContext {  // 避免装箱
				relation   = relation,
				input      = this,
				attacker   = host,
				searchArea = area,
			};

			// removed is reset for each entity because handlers only set it to drop the current
			// one; otherwise one removal would remove every entity after it.
			while (--index >= 0) {
				var e = list[index];
				context.current = e;
				context.removed = false;
				e.hitProofCollection.OnHit(HitPhase.OnSearch, ref context);
				if (context.removed)
					list.RemoveAt(index);
			}
		}

		public void SearchTarget(in SightAgent agent, in SightData sight, Relation r, bool isExecute, IList<IModelEntity> to) {
			if (!ctrl.enirorment.fightable)
				return;

			var search = new SightSearch {
				aoi         = host.aoi,
				agent       = agent,
				searchRange = 10f,
				work        = SightWork.Hit
			};

			sight.GetInsight(search, to);

			// Entities handed in before this skill use are tested against the same sight as well,
			// then everything is filtered by IsValid below.
			if (potentialTargets != null)
				sight.GetInsight(agent, potentialTargets, to, SightWork.Hit);

			var index = to.Count;
			while (--index >= 0) {
				var t = to[index];
				if (!IsValid(t, host, r, isExecute))
					to.RemoveAt(index);
			}
		}

		public int AddToTargets(IList<IModelEntity> src) {
			if (!ctrl.enirorment.fightable)
				return 0;

			var add   = 0;  // 添加了几个
			// Example: maxHit 3 and five unseen entities adds the first three and returns 3; ids
			// already in targets are skipped and not counted.
			var count = maxHit <= 0 ? int.MaxValue : maxHit;
			foreach (var t in src) {
				if (targets.Contains(t.id))
					continue;

				targets.Add(t.id);
				newTargets.Add(t);
				if (++add >= count)
					break;
			}

			return add;
		}

		public virtual void AppendTarget(IModelEntity m) {
			if (!ctrl.enirorment.fightable)
				return;

			var id = m.id;
			// ctrl.targetHit counts appends per entity id: the first gives 1, the next 2, and this
			// map becomes the targetHit table sent with each hit.
			if (ctrl.targetHit.TryGetValue(id, out var v))
				ctrl.targetHit[id] = ++v;
			else
				ctrl.targetHit.Add(id, 1);

			OnTargetAdd(m);
		}

		protected virtual void OnTargetAdd(IModelEntity en) {
		}

		/// <summary>
		/// The caller keeps prevtime and pass between calls and CalcTime updates them from now
		/// under the given scale; the result is true once pass is strictly greater than time.
		/// </summary>
		public bool TimeUp(TimeScaleType scaleType, float time, ref double prevtime, ref double pass) {
			GetTimeScale().CalcTime(now, scaleType, ref prevtime, ref pass);
			return pass > time;
		}

		/// <summary>
		/// 取得范围内SightBullet类，并进行销毁操作
		/// </summary>
		public void DestroyBullet(SightData sight) {
			// Only a controller whose vo enables bulletEliminator clears bullets.
			if (!bulletEliminator)
				return;

			var agent = SightAgent.Agent(host);
			DestroyBullet(host, agent, sight);
		}

		/// <summary>
		/// Marks for disposal, rather than destroying, every fly bullet in sight whose controller
		/// host is an enemy of host; bullets lacking a controller or host are skipped.
		/// </summary>
		public static void DestroyBullet(IModelEntity host, in SightAgent a, in SightData sight) {
			using (var recycle = new RecycleListVO<IBullet>()) {
				var list = recycle.list;
				var search = new SightSearch {
					agent = a,
					aoi   = host.aoi,
					work  = SightWork.CanSee,
				};

				sight.GetInsight(search, list);
				var index = list.Count;
				while (--index >= 0) {
					var bullet = list[index];
					if (!bullet.isFlyBullet)
						continue;

					var ctrl = bullet.controller;
					if (ctrl == null)
						continue;

					var bulletHost = ctrl.host;
					if (bulletHost == null)
						continue;

					if ((host.GetRelationTo(bulletHost) & Relation.Enemy) == 0)
						continue;

					bullet.MarkWillDispose();
				}
			}
		}

		public void Dispose() {
			if (keyholds != null) {
				keyholds.Dispose();
				keyholds = null;
			}

			// workData goes back to root only while both are set, then both are dropped.
			if (workData != null && root != null) {
				root.BackWorkData(workData);
				workData = null;
			}

			root           = null;
			this._prevFireTime = -1;
		}
	}

	public class FireFxOutput : IBehaviorOutput {
		public int             actionIndex;  // action index
		public DamageCalc      damageCalc;
		public SkillHitPhase   hitPhase;
		public HitInfo         hitInfo;

		/// <summary>
		/// One table per output, refilled on every hit by make_hitvo; CopyTo does not copy it, so a
		/// clone gets a fresh table.
		/// </summary>
		public LuaTable hitInput = LuaManager.NewTable();

		private bool         _resultDone;
		private FightResult _result;  // 结果会作为入参，所以要有多个

		public FightResult result => _result;

		public int hitPowerAdded;  // 增加攻击力
		private long _equipBuffPos;

		public float targetDistance;  // 目标距离

		/// <summary>
		/// A bit mask that callers OR into; ResetForHitRunner clears it.
		/// </summary>
		public void AddEquipBuffPos(long val) {
			_equipBuffPos |= val;
		}

		/// <summary>
		/// The result is computed at most once until ResetForHitRunner; because _resultDone is set
		/// in finally, an early return for a null host or target or a thrown error also counts as
		/// done, leaving _result at its default.
		/// </summary>
		public void EndFight(FireFxInput input, IModelEntity target) {
			if (_resultDone)
				return;

			try {
				if (input.host == null || target == null)
					return;

				make_hitvo(input, target);
				BridgeSkillUtils.Fight(hitInput, out _result);
			}
			finally {
				_resultDone = true;
			}
		}

		private void make_hitvo(FireFxInput input, IModelEntity target) {
			
			var host = input.host;
			var src  = input.fxSource;

			damageCalc.targetOnAir = target.hitCollection.onAir;
			hitInput.Set("src", src as LuaBase);
			hitInput.Set("damageCalc", damageCalc);
			hitInput.Set("hostId", host.id);
			hitInput.Set("targetId", target.id);
			hitInput.Set("newTargets", input.newTargets.Count);
			hitInput.Set("totalTargets", input.ctrl.totalHitCount);
			hitInput.Set("hitPhase", (int) hitPhase);
			hitInput.Set("equipBuffPos", _equipBuffPos);
			hitInput.Set("bulletLife", input.bulletLife);
			// The distance sent is measured here from current positions; the targetDistance field
			// is not used for it.
			hitInput.Set("targetDistance", (host.position - target.position).magnitude);
			hitInput.Set("targetHit", MapToLua(input.ctrl.targetHit));
			// Keyed by entity id, so when host and target share an id the target's entry replaces
			// the host's.
			var tempAntiHit = LuaManager.NewTable();
			tempAntiHit.Set(host.id, host.antiHit.Temp());
			tempAntiHit.Set(target.id, target.antiHit.Temp());
			hitInput.Set("tempAntiHit", tempAntiHit);

			if (input is BulletInput bInput)
				BulletResult(bInput, target);
		}

		protected virtual void BulletResult(BulletInput input, IModelEntity target) {
		}

		protected static LuaTable MapToLua(IDictionary<long, int> map) {
			var r = LuaManager.NewTable();
			foreach (var pair in map)
				r.Set(pair.Key, pair.Value);
			return r;
		}

		/// <summary>
		/// Sums the counts, e.g. {a: 2, b: 1} gives 3.
		/// </summary>
		protected static int TotalHitCount(IDictionary<long, int> map) {
			var count = 0;
			foreach (var pair in map)
				count += pair.Value;
			return count;
		}

		/// <summary>
		/// Copies the cached result and done flag but not _equipBuffPos, damageCalc or hitPhase;
		/// CopyResultFrom also carries the buff mask.
		/// </summary>
		protected void CopyTo(FireFxOutput dst) {
			dst.actionIndex   = actionIndex;
			dst._result        = _result;
			dst._resultDone    = _resultDone;
			dst.hitInfo       = hitInfo;
			dst.hitPowerAdded = hitPowerAdded;
		}

		internal void CopyResultFrom(FireFxOutput src) {
			this._result     = src._result;
			this._resultDone = src._resultDone;
			_equipBuffPos    = src._equipBuffPos;
		}

		public virtual FireFxOutput Clone() {
			var v = new FireFxOutput();
			CopyTo(v);
			return v;
		}

		public virtual void ResetForHitRunner() {
			_result      = default;
			_resultDone  = false;
			_equipBuffPos = 0;
		}

		public void Dispose() {
		}
	}
}
