/*
 * Generic predicate over message events. It is contravariant in T, so a filter for MessageEvent
 * can also serve for any subtype.
 */
namespace game
{
    namespace ai
    {
        namespace personality
        {
            namespace message
            {
                public interface IMessageFilter<in T> where T:MessageEvent
                {
                    bool Check(T val);
                }
            }
        }
    }
}
