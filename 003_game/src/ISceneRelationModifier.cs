/*
 * Scene hook that reports the relation between two entities through an out parameter, plus a bool
 * result.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface ISceneRelationModifier
            {

                bool GetRelation(IModelEntity a, IModelEntity b, out Relation relation);
            }
        }
    }
}
