/*
 * Contract for attack data implemented on the Lua side. C# uses it to read a skill's ids, ranges,
 * animation speed, locate and fire modes, effect list and cooldown, to query buff properties and
 * break priority, and to set styles. CSharpCallLua lets XLua bind a Lua table to it.
 */
using UnityEngine;
using XLua;

namespace game
{
    namespace ai
    {
        namespace machine
        {
            namespace vo
            {

                /// <summary>
                /// 攻击数据源接口
                /// </summary>
                [CSharpCallLua]
                public interface IAttackSource
                {
                    long uuid { get; }
                    float minRange { get; }
                    float maxRange { get; }

                    float animSpeed { get; }

                    float fireRangeMul { get; }

                    int locateMode { get; }
                    string locatePrefab { get; }
                    long skillId { get; }

                    int typeSkillId { get; }

                    int fireMode { get; }
                    /// <summary>
                    /// Typed as object, so callers have to cast it to whatever the Lua side
                    /// supplies.
                    /// </summary>
                    object fxlist { get; }

                    float cd { get; }

                    float getBuffProperty(int type);

                    /// <summary>
                    /// Returns an int rather than a bool, so the result can carry more than yes or
                    /// no.
                    /// </summary>
                    int canBreak(IAttackSource other);

                    void setStyle(int type, string style);
                }
            }
        }
    }
}
