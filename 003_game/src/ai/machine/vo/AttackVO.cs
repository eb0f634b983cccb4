/*
 * Snapshot of one attack built from an IAttackSource: it copies the source's range, speed, locate
 * and fire settings into read-only fields, and in FullInfo mode also resolves the source's fx file
 * names into FireFxRoot trees. Each loaded tree gets its file name as sourceFile, which
 * AttackPreloader uses to load a file's animations only once. The ready flag can start set or be
 * raised later by MarkReady, and Fetch fills skill-locate info only while the attack is not ready.
 */
using System.Collections.Generic;
using System.Text;
using game.ai.client;
using game.ai.entity;
using game.ai.firefx;
using pure.assetdb;
using pure.utils;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.machine.vo
{
    public class AttackVO
    {
        private static int count;
        public readonly long uuid;

        /// <summary>
        /// Only assigned in FullInfo mode; other modes leave it null.
        /// </summary>
        public IList<FireFxRoot> fxlist { get; }

        public bool cdClearFlag;
        public AttackVO prev;
        public IModelEntity target;
        public Vector3 position;
        public FireLocation type = FireLocation.AssignPosition;
        public bool done;

        public readonly long            skillId;
        public readonly int             typeSkillId;
        public readonly float           minRange;
        public readonly float           maxRange;
        public readonly float           animSpeed;
        public readonly float           fireRangeMul;
        public readonly SkillLocateMode locateMode;
        public readonly string          locatePrefab;
        public readonly FireMode        fireMode;
        public readonly bool            error;
        public readonly bool            bulletEliminator;
        public readonly IAttackSource   source;

        /// <summary>
        /// Joins the tree file names, each followed by a semicolon, e.g. "a;b;"; it reads fxlist,
        /// so only FullInfo objects can use it.
        /// </summary>
        public string fxFiles
        {
            get
            {
                var builder = new StringBuilder();
                for (int i = 0; i < fxlist.Count; i++)
                {
                    builder.AppendFormat("{0};", fxlist[i].sourceFile);
                }
                return builder.ToString();
            }
        }

        public bool ready { get; private set; }
        internal int slot;
        public readonly AttackVoInfoType smode;
        
        public AttackVO(IAttackSource src, bool ok, AttackVoInfoType sm)
        {
            uuid = src.uuid;
            smode = sm;
            ready = ok;
            source = src;

            animSpeed = source.animSpeed;
            fireRangeMul = source.fireRangeMul;
            minRange = source.minRange;
            maxRange = source.maxRange;
            locateMode = (SkillLocateMode)source.locateMode;
            locatePrefab = source.locatePrefab;
            skillId = source.skillId;
            typeSkillId = source.typeSkillId;
            fireMode = (FireMode)source.fireMode;
            
            if (smode == AttackVoInfoType.FullInfo)
            {
                bulletEliminator = source.getBuffProperty((int)BuffProperty.BulletElimiator) > 0;
                  
                var fxnames = to_stringlist(source.fxlist);
                // An empty name list is logged and sets error, but an empty fxlist is still
                // created.
                if (fxnames.Count == 0)
                {
                    GlobalLogger.Error($"fireskill {skillId:X} fxlist is empty");
                    error = true;
                }
                fxlist = new RecycleList<FireFxRoot>();
                for (int i = 0; i < fxnames.Count; i++)
                {
                    var name       = fxnames[i];
                    if (!TreeFileUtils.TryGet<FireFxRoot>(name, out var tree))
                    {
                        GlobalLogger.Error($@"Fx Tree {name} : {tree} lost");
                        error = true;
                        // A missing tree stops construction there: error is set and the trees
                        // after it are not added.
                        return;
                    }
                    tree.sourceFile = name;
                    fxlist.Add(tree);
                }
            }
        }


        public void MarkReady()
        {
            ready = true;
        }

        /// <summary>
        /// Clears info first, so a ready attack hands back empty info; otherwise it fills the
        /// locate prefab's asset GUID, the min and max range, the skill id and the slot.
        /// </summary>
        public void Fetch(ref Action_SkillLocate info)
        {
            info.Clear();
            if (ready) return;
            info.prefab = AssetUtils.AddressToGUID<GameObject>(locatePrefab);
            info.range = new Vector2(minRange, maxRange);
            info.skillId = skillId;
            info.slot = slot;
        }

        /// <summary>
        /// Accepts a plain string list as is or converts a Lua table to a string array; anything
        /// else yields null.
        /// </summary>
        private static IList<string> to_stringlist(object obj)
        {
            if (obj is IList<string> ilist)
            {
                return ilist;
            }

            if (!(obj is XLua.LuaTable table))
            {
                return null;
            }

            return table.Cast<string[]>();
        }
    }
}
