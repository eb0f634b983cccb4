/*
 * Places a random subset of NPCs at shuffled spawn points when Execute is called. The group that
 * last ran OnSceneStart becomes the static target, and Execute does nothing before one has. Run
 * keeps the units whose NPC exists and is not dead, and picks up to qty of them through
 * ArrayRandom_ListMode. It then pairs them with a shuffled copy of positions. Each paired entity
 * is moved to its point, turned to the point's Y rotation, and made idle, visible and interactive.
 */
using System;
using game.ai.entity;
using game.mono.data.npc;
using game.mono.mono;
using game.physic;
using pure.database;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.data
{
  public abstract class RandomEventGroup_Dll : AwakableMono
  {

    [Serializable]
    public class RandomEventUnit : IRandomElement
    {
      public NpcInstance_Dll npc;
      public float weight = 1;

      public float GetWeight()
      {
        return weight;
      }
    }

    public int qty = 2;
    public RandomEventUnit[] units = new RandomEventUnit[0];
    public GameObject[] positions = new GameObject[0];

    private static RandomEventGroup_Dll s_instance;
    #region static static
    public static void Execute()
    {
      if (!s_instance)
        return;
      s_instance.Run();
    }
    #endregion
    public override void OnSceneStart()
    {
      s_instance = this;
    }

    public void Run()
    {
      // Both pooled lists are disposed when their using blocks end, including on the early return
      // below.
      using (RecycleListVO<RandomEventUnit> copy = default)
      {
        using (RecycleListVO<RandomEventUnit> random = default)
        {
          var list = copy.list;
          foreach (var v in units)
          {
            var npc = v.npc;
            if (npc && npc.entity.mode != ActionMode.Dead)
            {
              list.Add(v);
            }
          }

          if (list.Count == 0) return;
          var resultArr = random.list;

          ArrayRandom_ListMode.Random(list, resultArr, qty);

          // A copy is shuffled so the positions array keeps its order for later runs.
          var posArr = new GameObject[positions.Length];
          Array.Copy(positions, posArr, positions.Length);
          ArrayUtils.Shuffle(posArr);
          // Places only as many NPCs as the shorter of the picked list and the points. For
          // example, 2 picked and 5 points places 2.
          var min = Math.Min(resultArr.Count, posArr.Length);
          for (int i = 0; i < min; i++)
          {
            var npc = resultArr[i].npc;
            if (npc)
            {
              IModelEntity en = npc.entity;
              // The entity is checked again here before it is moved.
              if (en != null && en.mode != ActionMode.Dead)
              {
                var pos = posArr[i].transform.position;
                var rotate = posArr[i].transform.eulerAngles;
                en.MoveTo(pos);
                en.orientation = rotate.y;
                en.mode = ActionMode.Idle;
                en.visible = true;
                en.interactive = true;
              }
            }

          }
        }
      }
    }


  }
}
