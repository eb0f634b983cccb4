/*
 * Function data of type 199 that holds two asset pointers: an entry button style, which the
 * attribute marks ignorable, and a sprite for the panel title. Because 199 is at least 100, it
 * uses no background.
 */
using pure.refactor;

namespace game.mono.data.npc
{
    public abstract class NpcFuncPanel_Dll : NpcFuncData
    {
        [AssetPtr(typeof(UnityEngine.GameObject) , "入口按钮样式" , ignorable = true)]
        public pure.assetdb.AssetPtr asset = new pure.assetdb.AssetPtr();
        
        // panel
        [AssetPtr(typeof(UnityEngine.Sprite) ,  "面板头设置")]
        public pure.assetdb.AssetPtr title = new pure.assetdb.AssetPtr();

        public override int funcType => 199;
    }
}
