namespace game.mono.data.npc
{
    /// <summary>
    /// Code 120 is above 100, so no background by default.
    /// </summary>
    public abstract class NpcFuncExchangeShop_Dll : NpcFuncData
    {
        // access by Localmodel
        public int lootId = -1;
        
        public string panel;
        
        // 特殊模式以及 cost 的设定，由面板直接获取

        public override int funcType => 120;
    }
}
