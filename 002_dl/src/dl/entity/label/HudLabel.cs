using game.ai.entity;

namespace dl.entity.label
{
    /// <summary>
    /// Base of the labels that make up an entity's head-up display; scene acts show or hide them.
    /// </summary>
    public abstract class HudLabel : LabelBase
    {
    }
}
