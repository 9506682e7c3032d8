/*
 * Tests that drive the example host through the menu, using the Play helpers: each test builds a
 * Host inside a using block, so the host is disposed when the test ends. Play.Start opens the menu
 * with F8 and asserts that every command lands. The tests check that the loader applies every
 * hook, that the open menu pauses the game and holds its input, how Escape and F8 close the menu,
 * and that settings persist in the plugin config. They also cover session data riding along with
 * the game save, damaged data disabling edits, and score uploads being counted through the
 * SteamUserStats stub.
 */
using System; using Eremite.Model; using Example; using StormControl;
using Steamworks; using UnityEngine.EventSystems; using Xunit; using static Tests.Play;
namespace Tests {
public class MenuTests {
    /// <summary>
    /// Every entry in Patches.Status must be true. The score-upload hook is also named on its own,
    /// because ScoresAreUploadedUntilSomethingIsModified relies on it.
    /// </summary>
    [Fact] public void PluginCreatedByTheLoaderAppliesEveryHook() {
        using var host=new Host();
        Assert.True(host.Plugin.SaveReady);
        Assert.NotEmpty(Patches.Status); Assert.DoesNotContain(Patches.Status,s => !s.Value);
        Assert.True(Patches.Status["SteamUserStats.UploadLeaderboardScore"]);
    }
    [Fact] public void MenuPausesTheSettlementAndHoldsTheGamesInputWhileOpen() {
        using var host=new Host(); var time=Services.TimeScaleService; var input=Services.InputService; var events=EventSystem.current;
        // The button is held down before the menu opens, so the later false from
        // GetMouseButtonDown shows that the menu swallows input the game already had.
        input.mouseButtons[0].down=true;
        host.Do("key F8");
        Assert.Contains("常用操作",host.Shown()); Assert.True(time.IsPaused());
        Assert.False(input.GetMouseButtonDown(0)); Assert.True(input.IsLocked());
        // Both counters stay at 0, which shows that neither the event system nor the game pointer
        // advances while the menu is open.
        events.Update(); Services.GameInputService.UpdateGamePointer(); Assert.Equal(0,events.updates+Services.GameInputService.pointerUpdates);
        Assert.Contains("OpenURL https://torvotix.cc/",Printed(() => host.Do("click Selrelia")));
        host.Do("click 关闭");
        Assert.Empty(host.Screen); Assert.Equal(1,time.Scale.Value);
        // Right after closing, the time scale is already back to 1, but the event system still
        // skips its update. It counts again only after the 0.3 wait, and only then is input
        // unlocked.
        events.Update(); Assert.Equal(0,events.updates);
        host.Do("wait 0.3"); events.Update(); Assert.Equal(1,events.updates); Assert.False(input.IsLocked());
    }
    /// <summary>
    /// The confirmation comes from the season-skip action. Escape goes back one level at a time:
    /// first to the season page, then out of the menu.
    /// </summary>
    [Fact] public void EscapeClosesAnOpenConfirmationBeforeTheMenu() {
        using var host=Play.Start("click 时间","click 进入下一季节");
        Assert.Contains("确认执行",host.Shown());
        host.Do("key Escape");
        Assert.Contains("当前季节：Drizzle",host.Shown());
        host.Do("key Escape"); Assert.Empty(host.Screen);
        host.Do("key F8","key F8"); Assert.Empty(host.Screen);
        // The season is still Drizzle, so the action that was cancelled never ran.
        Assert.Equal(Season.Drizzle,Services.StateService.State.gameplay.season);
    }
    [Fact] public void SettingsScalePauseDefaultsAndDiagnostics() {
        using var host=Play.Start("click 居民","type carry 2","click 应用 4","click 设置","type scale 1.5","click 应用 1");
        // Binding the same section and key gives the entry the menu wrote, so Value reads back the
        // scale typed in.
        Assert.Equal(1.5f,host.Plugin.Config.Bind("Menu","Scale",1f,"").Value);
        // With the pause option switched off, the open menu stops pausing the settlement at once.
        host.Do("click [开] 打开菜单暂停聚落");
        Assert.False(Services.TimeScaleService.IsPaused()); Assert.False(host.Plugin.Config.Bind("Menu","Pause",true,"").Value);
        host.Do("click 恢复本局菜单默认","click 确认执行");
        // Restoring the defaults empties the values, but Modified stays true: once the session has
        // been changed, it stays marked.
        Assert.Empty(Game.Session.Values); Assert.True(Game.Session.Modified);
        host.Do("click 展开接口诊断 · 0 项不可用");
        var screen=host.Shown();
        Assert.All(Patches.Status.Keys,key => Assert.Contains("✓ " + key,screen));
    }
    [Fact] public void SessionDataGoesOutWithTheSaveAndComesBackOnLoad() {
        // The carry value is set to 2 and the settlement is saved. Leave and enter then reload
        // that session from the save.
        using var host=Play.Start("click 居民","type carry 2","click 应用 4","click 常用","click 保存当前聚落","leave","enter");
        Assert.True(Game.Session.Modified); Assert.Equal(2,Game.Session.Get("carry"));
        Assert.Contains("已修改",host.Shown());
    }
    [Fact] public void DamagedMenuDataLoadsClearedAndDisablesEditsUntilDefaultsAreRestored() {
        using var host=Play.Start("click 居民","type carry 2","click 应用 4","click 常用","click 保存当前聚落");
        // The carry value is rewritten to 0 in the saved JSON, which is outside its range. This
        // only works while the save writes it exactly as "carry":2.0; otherwise Replace changes
        // nothing and the test fails.
        Services.GameSaveService.lastSave=Services.GameSaveService.lastSave.Replace("\"carry\":2.0","\"carry\":0.0");
        host.Do("leave","enter");
        // A session that fails validation loads invalid and emptied. Buttons are then disabled,
        // and Actions throw until the defaults are restored from settings.
        Assert.True(Game.Session.Invalid); Assert.Empty(Game.Session.Values);
        Assert.Equal("the button is disabled",host.Run("click 清空不耐烦"));
        Assert.Contains("不兼容",Assert.Throws<InvalidOperationException>(() => Actions.Stock(Game.Catalog.GetGood("Wood"),1,0)).Message);
        host.Do("click 设置","click 恢复本局菜单默认","click 确认执行","click 常用","click 清空不耐烦");
        Assert.Equal("清空不耐烦：完成。",host.Status);
    }
    [Fact] public void ScoresAreUploadedUntilSomethingIsModified() {
        using var host=Play.Start("click 资源","click 木材");
        // Uploads is static and carries over between tests, so the test compares against the count
        // taken at its start.
        int before=SteamUserStats.Uploads; SteamUserStats.UploadLeaderboardScore(10);
        Assert.Equal(before+1,SteamUserStats.Uploads);
        // Adding wood marks the session modified, and from then on the hooked upload no longer
        // reaches the counter.
        host.Do("click 增加");
        SteamUserStats.UploadLeaderboardScore(10);
        Assert.Equal(before+1,SteamUserStats.Uploads);
    }
}
}
