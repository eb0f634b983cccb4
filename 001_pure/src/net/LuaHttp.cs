/*
 * Exposes three HTTP calls to Lua scripts. Each builds a request, hands it to AssetDB.loader.Load,
 * and calls the Lua function back with 1 on success or 0 otherwise, plus the reply. The first Send
 * is a GET that returns parsed JSON as a table. The second Send posts a table as a JSON body.
 * SendForm posts the same JSON as a WWW form and returns the raw text.
 */
using pure.utils.json;
using XLua;
using pure.lua;

namespace pure.net
{
    [LuaCallCSharpAttribute, LuaNameSpace]
    public static class LuaHttp
    {
        [LuaNameSpace]
        public static void Send(string url, LuaFunction call)
        {
            var req=new Req_Json()
            {
                url=url,
            };

            pure.assetdb.AssetDB.loader.Load<JsonNode, Req_Json>(req, (resp) =>
            {

                // v stays null when no JSON arrived, so the script then gets no table as its
                // second argument.
                LuaTable v = null;
                var json=resp.asset;
                if (json != null)
                    v=json.ToLua();
         
                if (call != null)
                    call.Action(resp.result == LoadResult.OK ? 1 : 0, v);
            }, true);
        }

        public static void Send(string url, LuaTable form, LuaFunction call)
        {
            var json= form.ToJson();
            var req=new Req_Json
            {
                url=url,
                  method= HttpMethod.Post,
                  formType=FormType.Json,
                  form=json
            };
            // The reply is converted in the same Lua environment that the form table belongs to.
            var env = form.luaEnv;
            pure.assetdb.AssetDB.loader.Load<JsonNode,Req_Json>(req, (resp) =>
            {
                LuaTable v=null;
                var asset= resp.asset;
                if (asset != null)
                {
                    v = asset.ToLua(env);
                }
                    
                if (call != null)
                    call.Action(req.result==LoadResult.OK?1:0, v);
            }, true);
        }

        [LuaNameSpace]
        public static void SendForm(string url, LuaTable form, LuaFunction call)
        {
            var json = form.ToJson();
            var req= new Req_String
            {
                url = url,
                method = HttpMethod.Post,
                formType = FormType.WWW,
                form = json
            };
           
            pure.assetdb.AssetDB.loader.Load<string,Req_String>(req, (resp) =>
            {
              
                if (call != null)
                    call.Action(resp.result==LoadResult.OK ?1: 0, resp.asset);
            }, true);
        }

    }

}
