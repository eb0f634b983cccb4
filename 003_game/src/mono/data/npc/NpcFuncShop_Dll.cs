namespace game.mono.data.npc
{
    public abstract class NpcFuncShop_Dll : NpcFuncData
    {
        public int group;     // shop to be generated from which group of product
        
        public int observeMode;

        /// <summary>
        /// 0 is below 100, so the shop gets a background.
        /// </summary>
        public override int funcType => 0;
    }
}
