/*
 * String keys for node types in personality trees: composites, message iterators, fight, fear,
 * alarm and help behaviours, hit memory, and mode and property nodes. Values are const and are
 * matched by exact text, so they must stay as written.
 */
namespace game
{
    namespace ai
    {
        namespace personality
        {
            public static class PersonalityType
            {
                // tree type
                public const string Root = "person:root";
                public const string Sequence = "person:seq";
                /// <summary>
                /// The text is pseron:pal, so it does not begin with the person: prefix that the
                /// other keys share.
                /// </summary>
                public const string Parallel = "pseron:pal";
                public const string Selector = "person:selector";
                public const string Random = "person:random";

                // add is the tag tha used be batch served to add actions.so iter posfix maybe.
                public const string IterAttackMessage = "person:iterAttackMessage";
                /// <summary>
                /// The iterator keys all share person:iter, followed by the message or sight kind.
                /// </summary>
                public const string IterAlarmMessage = "person:iterAlarmMessage";
                public const string IterHelpMessage = "person:iterHelpMessage";
                public const string IterTargetInSight = "person:iterTargetInSight";

                //ai behavior
                //1 fight 
                public const string Attack = "person:attack";

                //2 fear
                public const string Flee = "person:flee"; //逃跑至视野之后

                public const string CallPolice = "person:callPolice"; //报警群友

                //3 alarm
                public const string Investigate = "person:investigate"; //视野视听追逐前往

                //4 help
                public const string GoHelp = "person:goHelp"; //视野视听追逐前往

                /// <summary>
                /// GoHelp and CallHelp are separate keys for the help branch.
                /// </summary>
                public const string CallHelp = "person:callHelp"; //视野呼叫前往

                //momory
                public const string OnHit = "person:onHit"; //视野内受击

                //启动模式
                public const string OnMode = "person:onMode";

                //属性
                public const string Property = "person:property";
            }
        }
    }
}
