/*
 * Checks the prelogin exchange with the native layer. With sdkinfo.json in streaming assets, a
 * NativeForm_Prelogin sent after Start is answered at once with the file's configURL and the
 * form's guid. A later reply carrying the same guid leaves that response unchanged.
 */
using System.IO;
using pure.assetdb;
using pure.native;
using pure.utils.json;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class NativeTests
{
    [Fact]
    public void Prelogin_form_is_answered_with_the_sdk_info_and_later_replies_are_dropped()
    {
        Engine.Start();
        // The sdk info file is written before NativeManager.Start, whose answer should carry its
        // configURL.
        File.WriteAllText(Application.streamingAssetsPath + "/sdkinfo.json", "{\"configURL\":\"http://localhost:1/config.json\"}");
        NativeManager.Start();
        var form = new NativeForm_Prelogin();
        NativeManager.Send(form);
        // The form is already done when Send returns.
        Assert.True(form.isDone);
        Assert.Equal("http://localhost:1/config.json", (string)form.response["configURL"]);
        Assert.Equal(form.guid, (int)form.response["guid"]);
        var late = Json.Parse("{\"method\":\"requestStart\",\"configURL\":\"other\"}");
        // The late reply carries the form's guid, so it matches the form that was already
        // answered.
        late.Add("guid", form.guid);
        NativeManager.OnReply(late);
        Assert.Equal("http://localhost:1/config.json", (string)form.response["configURL"]);
    }
}
