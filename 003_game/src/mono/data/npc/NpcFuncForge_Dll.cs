namespace game.mono.data.npc
{
    public abstract class NpcFuncForge_Dll : NpcFuncData
    {
        public int group;   // to get process item group of forge
        
        /// <summary>
        /// 7 is below 100, so useBackground is true.
        /// </summary>
        public override int funcType => 7;
    }
}
