using System.Linq; using Example; using Newtonsoft.Json; using Eremite.Model.State; using StormControl; using Xunit;
namespace Tests {
public class MenuTests {
    [Fact] public void PluginCreatedByTheLoaderAppliesEveryHook() {
        using var host=new Host();
        Assert.True(host.Plugin.SaveReady);
        Assert.NotEmpty(Patches.Status); Assert.DoesNotContain(Patches.Status,s => !s.Value);
        Assert.True(Patches.Status["SteamUserStats.UploadLeaderboardScore"]);
    }
    [Fact] public void SessionDataGoesOutWithTheSaveAndComesBackOnLoad() {
        using var host=Play.Start("click 居民","type carry 2","click 应用 4","click 常用","click 保存当前聚落","leave","enter");
        Assert.True(Game.Session.Modified); Assert.Equal(2,Game.Session.Get("carry"));
        Assert.Contains("已修改",host.Shown());
    }
    [Fact] public void MenuDataBreakingARuleLoadsInvalidAndCleared() {
        using var host=new Host();
        var state=JsonConvert.DeserializeObject<GameState>("{\"torvotixStormControl\":{\"Schema\":1,\"Id\":\"x\",\"Values\":{\"carry\":0,\"housing\":3}}}");
        var data=SaveContract.For(state);
        Assert.True(data.Invalid); Assert.True(data.Modified); Assert.Empty(data.Values);
    }
}
}
