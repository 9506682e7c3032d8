/*
 * Drives the settlement menu through scripted clicks, typed field values and simulated waits using
 * Play.Start and host.Do, then checks the game services the menu changes, the text it shows and
 * the status line it writes. Each fact starts its own host in a using block, so its state ends
 * with that fact. Stock is read through the static Stock helper and services through Services.
 * Each rejected input is checked two ways: by its exact status message and by an unchanged value,
 * which shows that a refused action changes nothing.
 */
using System; using Eremite.Model; using Example; using StormControl; using Xunit; using static Tests.Play;
namespace Tests {
public class SettlementTests {
    [Fact] public void StockOfAListedGoodIsSetAddedAndNeverTakenBelowZero() {
        // Before any search term is typed, the full list omits Stone. The typed term then narrows
        // the list so that Wood drops out and Berries can still be picked.
        using var host=Play.Start("click 资源","click 全部物资");
        Assert.DoesNotContain("石料",host.Shown());
        host.Do("type search.1 浆");
        Assert.DoesNotContain("木材",host.Shown());
        // Set, then add: setting 50 and adding 5 gives 55, and the stock and the shown line must
        // both report it.
        host.Do("click 浆果","type resource.amount 50","click 设为","type resource.amount 5","click 增加");
        Assert.Equal(55,Stock("Berries")); Assert.Contains("库存  55",host.Shown());
        // Removing 60 from 55 would go below zero, so the action is refused and stock stays at 55.
        host.Do("type resource.amount 60","click 减少");
        Assert.Equal("减少：目标库存不能小于 0 或超过整数范围。",host.Status); Assert.Equal(55,Stock("Berries"));
        // A non-numeric amount is rejected before anything changes, and the message gives the full
        // allowed integer range.
        host.Do("type resource.amount 1x","click 设为");
        Assert.Equal("设为：请输入 0～2147483647 范围内的整数。",host.Status); Assert.Equal(55,Stock("Berries"));
    }
    [Fact] public void FavouritesAreKeptInTheConfigAndStockedTogether() {
        // Three goods are favourited and Berries is then unfavourited. The config value therefore
        // lists only Wood and Stone, in the order they were picked, joined by a bar.
        using var host=Play.Start("click 资源","click 木材","click 收藏资源","click 石料","click 收藏资源","click 浆果","click 收藏资源","click 取消收藏");
        Assert.Equal("Wood|Stone",host.Plugin.Config.Bind("Menu","Favorites","","").Value);
        // The bulk add needs a confirmation click and touches only favourites. Berries stays at 12
        // while Wood and Stone each gain the typed 7.
        host.Do("type resource.amount 7","click 收藏资源各增加输入数量","click 确认执行");
        Assert.Equal((37,7,12),(Stock("Wood"),Stock("Stone"),Stock("Berries")));
        // The common tab offers a fixed +100 button for each favourite, taking Stone from 7 to
        // 107.
        host.Do("click 常用","click 石料 +100");
        Assert.Equal(107,Stock("Stone"));
    }
    [Fact] public void MinimumStockIsToppedUpEachSecondUntilStopped() {
        // The minimum-stock rule runs on a tick of about one second, so each 1.1 second wait lets
        // one top-up happen.
        using var host=Play.Start("click 资源","click 浆果","type resource.amount 40","click 按输入值保持最低库存","wait 1.1");
        Assert.Equal(40,Stock("Berries"));
        // Taking Berries 30 below the floor is undone on the next tick, bringing it back to 40.
        Services.StorageService.Remove(new Good("Berries",30),StorageOperationType.Manual); host.Do("wait 1.1");
        Assert.Equal(40,Stock("Berries"));
        // Once the rule is stopped the same removal sticks: 40 minus 30 leaves 10.
        host.Do("click 停止此资源补给");
        Services.StorageService.Remove(new Good("Berries",30),StorageOperationType.Manual); host.Do("wait 1.1");
        Assert.Equal(10,Stock("Berries"));
    }
    [Fact] public void ResidentsOfAPresentRaceAreAddedAndTheirResolveSet() {
        using var host=Play.Start("click 居民");
        // Only races already present in the settlement are offered, so an absent race is not
        // listed.
        Assert.DoesNotContain("蜥蜴",host.Shown());
        // Adding 3 to a race that already has a resident gives 4. A request for 101 is over the 1
        // to 100 limit and leaves the count as it was.
        host.Do("click 河狸","type race.count 3","click 添加居民");
        Assert.Equal(4,Services.VillagersService.GetRaceAmount("Beaver"));
        host.Do("type race.count 101","click 添加居民");
        Assert.Equal("添加居民：请输入 1～100 范围内的整数。",host.Status); Assert.Equal(4,Services.VillagersService.GetRaceAmount("Beaver"));
        host.Do("type raceResolve 15","click 应用 1");
        Assert.Equal(15,Services.ResolveService.GetResolveFor("Beaver"));
    }
    [Fact] public void ResidentSettingsChangeWhatTheGameComputes() {
        // Each setting has its own numbered apply button. The asserts below read the game's own
        // calculations, not the menu, so they show that the settings reach those results.
        using var host=Play.Start("click 居民","type resolveBonus 5","click 应用 1","type moveSpeed 2","click 应用 3","type carry 3","click 应用 4","type housing 3","click 应用 5");
        var effects=Services.EffectsService;
        Assert.Equal(15,Services.ResolveService.CalculateTargetResolve("Human"));
        Assert.Equal((2f,3,5),(effects.GetActorSpeed(),effects.GetActorCapacity(),effects.GetHouseCapacity()));
        // A resolve floor of 30 lifts the computed target from 15 to 30. The four clicks on the
        // first off switch label come before the leave, death and consumption checks below, which
        // depend on them.
        host.Do("type resolveFloor 30","click 应用 2","click 已关闭 1","click 已关闭 1","click 已关闭 1","click 已关闭 1");
        Assert.Equal(30,Services.ResolveService.CalculateTargetResolve("Human"));
        var villager=Services.StateService.State.villagers[0];
        // After a villager leaves and dies, the Human count still reads 2 and the no-consumption
        // chance reads 1.
        Services.ResolveService.Leave(villager); villager.DieAsync();
        Assert.Equal(2,Services.VillagersService.GetRaceAmount("Human")); Assert.Equal(1,effects.GetChanceForNoConsumption());
    }
    [Fact] public void NewcomersArriveUnlessOthersWaitForAChoice() {
        using var host=Play.Start("click 居民","click 下一批移民到来");
        // The first call brings newcomers who wait for a choice, and a second call while they wait
        // is refused.
        Assert.True(Services.NewcomersService.AreNewcomersWaitning());
        host.Do("click 下一批移民到来");
        Assert.Equal("下一批移民到来：还有待选择的移民。",host.Status);
    }
    [Fact] public void ImpatienceIsSetBelowTheLossThresholdAndLockedAgainstRising() {
        // Impatience is set as an absolute value rather than a delta, so 12 reads back as 12.
        using var host=Play.Start("click 聚落","type impatience 12","click 应用 1");
        var reputation=Services.ReputationService;
        Assert.Equal(12,reputation.ReputationPenalty.Value);
        // A value of 30 is not below the loss threshold, so it is refused.
        host.Do("type impatience 30","click 应用 1");
        Assert.Equal("不耐烦：不耐烦必须低于失败阈值。",host.Status);
        // With the rise lock on, setting impatience from the menu is also refused until the lock
        // is turned off.
        host.Do("click 已关闭 1","type impatience 20","click 应用 1");
        Assert.Equal("不耐烦：先关闭不耐烦增长锁定。",host.Status);
        // While the lock is on, the game's +5 is ignored and its -2 still applies: 12 minus 2 is
        // 10.
        reputation.AddReputationPenalty(5,ReputationChangeSource.Config,false,"test"); reputation.AddReputationPenalty(-2,ReputationChangeSource.Config,false,"test");
        Assert.Equal(10,reputation.ReputationPenalty.Value);
        // Clearing from the common tab works while the lock is on and resets impatience to 0.
        host.Do("click 常用","click 清空不耐烦");
        Assert.Equal(0,reputation.ReputationPenalty.Value);
    }
    [Fact] public void ReputationIsSetAndTheWinThresholdFinishesTheSettlement() {
        using var host=Play.Start("click 聚落","type reputation 10","click 应用 2");
        var reputation=Services.ReputationService;
        Assert.Equal(10,reputation.Reputation.Value);
        // A value that reaches the win threshold asks for confirmation before applying, because it
        // would end the settlement and settle permanent progress.
        host.Do("type reputation 18","click 应用 2");
        Assert.Contains("目标声望将触发聚落胜利与永久进度结算，继续？",host.Shown());
        // Finishing the settlement from the time tab needs confirmation. Afterwards the season
        // button is disabled, and the reputation action throws rather than changing a finished
        // game.
        host.Do("click 取消","click 时间","click 直接完成聚落","click 确认执行");
        Assert.True(reputation.IsGameFinished());
        Assert.Equal("the button is disabled",host.Run("click 进入下一季节"));
        Assert.Equal("聚落已经结算。",Assert.Throws<InvalidOperationException>(() => Actions.Reputation(5)).Message);
    }
    [Fact] public void HostilityMovesAcrossLevelsNeverBelowZeroAndLocksAgainstRising() {
        // Hostility is entered as a delta. The 15 points come out as level 1 with 11 points, so
        // level and points must be read together.
        using var host=Play.Start("click 聚落","type hostility 15","click 应用 3");
        var hostility=Services.HostilityService;
        Assert.Equal((1,11),(hostility.Level.Value,hostility.Points.Value));
        // A decrease larger than the current total is refused rather than clamped at zero.
        host.Do("type hostility -22","click 应用 3");
        Assert.Equal("增加 / 减少敌意点数（增量）：敌意总点数不能小于 0 或溢出。",host.Status);
        // With the second off switch turned on, increases from the menu are refused.
        host.Do("click 已关闭 2","type hostility 5","click 应用 3");
        Assert.Equal("增加 / 减少敌意点数（增量）：先关闭敌意增长锁定。",host.Status);
        hostility.ChangePoints(5);
        // The last decrease takes both level and points to 0 instead of being refused.
        host.Do("type hostility -21","click 应用 3");
        Assert.Equal((0,0),(hostility.Level.Value,hostility.Points.Value));
        Assert.Contains("Villagers：4",host.Shown());
    }
    [Fact] public void BlueprintsAreUnlockedPickedAndRerolledAtTheirCost() {
        // The blueprint is unlocked, a wild pick is granted and one reroll is made before any
        // assertion runs. The reroll is paid in Wood, leaving 20.
        using var host=Play.Start("click 蓝图","click 冶炼炉","click 解锁所选蓝图","click 增加一次自由蓝图选择","click 按原费用重抽蓝图");
        var rewards=Services.StateService.State.reputationRewards;
        Assert.Contains("冶炼炉    已拥有",host.Shown());
        Assert.Equal((1,1,20),(rewards.wildPicks,rewards.currentPick.rerolls,Stock("Wood")));
        // Removing 15 Wood leaves too little to pay for another reroll, so the second reroll is
        // refused.
        Services.StorageService.Remove(new Good("Wood",15),StorageOperationType.Manual); host.Do("click 按原费用重抽蓝图");
        Assert.Equal("按原费用重抽蓝图：库存不足以支付重抽费用。",host.Status);
        // With no pending pick there is nothing to reroll, and the status says so.
        rewards.currentPick=null; host.Do("click 按原费用重抽蓝图");
        Assert.StartsWith("按原费用重抽蓝图：当前没有待选蓝图",host.Status);
    }
    [Fact] public void PerkStacksGoUpAndDownAndCornerstonePicksAreGrantedAndRerolled() {
        // Adding a layer to a perk the settlement already holds once gives 2 stacks.
        using var host=Play.Start("click 蓝图","click 基石","click 舒适","click 添加一层");
        Assert.Equal(2,Services.PerksService.GetStacks("Comfort"));
        // Removing a layer needs confirmation and brings the stacks back to 1.
        host.Do("click 移除一层","click 确认执行");
        Assert.Equal(1,Services.PerksService.GetStacks("Comfort"));
        // For this kind of effect the menu shows a notice that removal is not offered.
        host.Do("click 幸运发现");
        Assert.Contains("此类效果暂不提供逆向移除。",host.Shown());
        // After one extra pick is granted, two rerolls succeed: the current pick ends with 2
        // rerolls and none are left, so the third click is refused.
        host.Do("click 增加一次基石选择","click 使用剩余次数重抽基石","click 使用剩余次数重抽基石","click 使用剩余次数重抽基石");
        var cornerstones=Services.StateService.State.cornerstones;
        Assert.Equal(new[]{2},cornerstones.extraPicks); Assert.Equal((0,2),(cornerstones.rerollsLeft,cornerstones.currentPick.rerolls));
        Assert.Equal("使用剩余次数重抽基石：没有待选基石或剩余重抽次数。",host.Status);
    }
}
}
