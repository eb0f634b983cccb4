namespace dl.ai.entity
{
    using pure.stateMachine;

    public enum VisibleSetting
    {
    }

    /// <summary>
    /// Marks its host as one whose display follows the visibility settings.
    /// </summary>
    public sealed class Aux_Visibility : IAuxiliary
    {
        public IEntity entity { get; private set; }

        public void SetEntity(IEntity entity)
        {
            this.entity = entity;
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }
    }
}
