/*
 * Marks an entity as server-controlled and fills it from an NPC instance record supplied by the
 * server. SetNpcInfo copies labels, relation, NPC id, map icon, interaction flags, nearby data and
 * actions onto the entity, then passes the entity to a Lua hook. Most data-interface members
 * return fixed values. Each tick points the entity's follow target at the owner id.
 */
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono.data;
using game.mono.data.npc;
using game.ui;
using pure;
using pure.assetdb;
using pure.lua;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using UnityEngine;

namespace game.ai.client
{
  public class Aux_ServerData : IAux_NpcData, IAuxInternalTick
  {
    public long owner;
    private IModelEntity _entity;
    private NpcInstance_Dll _inst;
    private bool _showBloodFly = true;
    private int _npcId;

    /// <summary>
    /// Only a Host entity reads the relation from the target's own server data; any other viewer,
    /// or a target without a valid instance, gets the default relation.
    /// </summary>
    Relation IAux_Relation.GetRalationTo(IModelEntity target)
    {
      if (_entity == target)
      {
        return Relation.Self;
      }

      if (_entity.entityType == EntityType.Host)
      {
        var component = target.GetAttach<Aux_ServerData>();
        if (component != null && component._inst)
        {
          return component._inst.npcData.relation;
        }
      }
      return default(Relation);
    }

    int IAux_Data.pathFindLoopAdd => 0;

    void IAux_Data.EnterAttack()
    {
    }

    void IAux_Data.SetModeTime(ActionMode mode, double time)
    {
    }

    double IAux_Data.GetModeTime(ActionMode mode)
    {
      return 0;
    }

    int IAux_Data.careerId => 0;

    bool IAux_Data.active
    {
      get
      {
        // Reports inactive once disposal is pending or the entity is dead.
        if (_entity == null || _entity.willDispose)
        {
          return false;
        }

        if (_entity.mode == ActionMode.Dead)
        {
          return false;
        }

        return true;
      }
    }

    bool IAux_Data.canPush => true;

    bool IAux_Data.canHitFly => true;

    bool IAux_Data.showBloodFly => _showBloodFly;

    HitMode IAux_Data.hitMode => HitMode.Damage;

    float IAux_Data.dieAwayPossibility => 0;

    AssistData IAux_Data.assist => null;

    public NpcType npcType
    {
      get
      {
        if (!_inst)
        {
          return default;
        }

        return _inst.npcType;
      }
    }

    int IAux_NpcData.npcId => _npcId;

    public void SetNpcInfo(NpcInstance_Dll inst)
    {
      _inst = inst;
      // A falsy instance is still stored, so npcType then reports the default; nothing else is
      // applied.
      if (!inst)
      {
        return;
      }

      inst.entity = _entity;
      // Non-NPC entities get only the back-link from the instance; labels and the rest are
      // NPC-only.
      if ((_entity.entityType & EntityType.Npc) == 0)
      {
        return;
      }

      // Reuses an existing label component or attaches a new one, so repeated calls add labels to
      // the same set.
      var label = _entity.GetAttach<Aux_Labels>() ?? _entity.Attach(new Aux_Labels());
      if (inst.npcData)
      {
        label.AddLabel(inst.npcData.labels);
        _entity.relation = inst.npcData.relation;
        _npcId = inst.npcData.npcId;
      }

      label.AddLabel(inst.extraLabels);
      if (inst.mapIcon)
      {
        _entity.mapGenerator = inst.mapIcon;
        MapManager.Add(_entity);
      }

      _showBloodFly = inst.initData.showBloodFly;
      _entity.interactive = inst.initData.interactive;
      _entity.focusable = inst.initData.focusable;
      _entity.npcType = inst.npcType;

      var nearby = inst.nearbyData;
      if (nearby != null && nearby.isActive)
      {
        _entity.nearbyData = nearby;
      }

      _entity.actionCollection.Set(_inst.actions);
      // The Lua hook runs last, after every field has been copied, and is skipped when the module
      // can't be loaded.
      var require = LuaManager.Require<XLua.LuaFunction>("npcdefine_serverdata");
      if (require != null)
      {
        require.Action(_entity.id, inst, (int) _inst.npcType);
      }
    }

    void IAuxiliary.SetEntity(IEntity en)
    {
      _entity = en as IModelEntity;
      if (_entity == null)
      {
        // Throws instead of continuing because every other member dereferences _entity as a model
        // entity.
        throw new System.Exception("entity is not IModelEntity");
      }

      _entity.serverControl = true;
    }

    void IAuxiliary.Enter()
    {
    }

    void IAuxiliary.Exit()
    {
    }

    private void update_owner()
    {
      if (owner == 0)
      {
        return;
      }

      // Skips the lookup while the follow slot already holds the owner; otherwise it stores
      // whatever the lookup returns, which may be null when the owner isn't present.
      if (_entity.targets.GetSlot(TargetType.Follow).id == owner)
      {
        return;
      }

      var target = EntityManager.Find<IModelEntity>(owner);
      _entity.targets.Set(TargetType.Follow, target);
    }

    void ITicker.Tick(double now)
    {
      update_owner();
    }
  }
}
