/*
 * Covers the build, trader, water, time and permanent-progress menus the same way as the
 * settlement facts: each fact starts a host, scripts clicks, typed values, key presses and waits,
 * then reads the game's services and state. Several facts assign fields on services or state, such
 * as the produced good, trade post presence or engine time, to set up a case before an action
 * runs. One fact installs a static trade window and clears it in a finally block so it cannot
 * carry into later facts.
 */
using Eremite.Buildings.UI.Trade; using Eremite.Controller; using Eremite.MapObjects; using Eremite.Model;
using Eremite.Model.Orders; using Eremite.Services; using Example; using StormControl; using UnityEngine; using Xunit; using static Tests.Play;
namespace Tests {
public class WorldTests {
    [Fact] public void ProductionSettingsScaleTheGamesRates() {
        // Speed 2 and amount 1.5 feed the production calculations. With 10 Wood set as the
        // produced good the amount becomes 15, and a fuel factor of 0 makes the burning time
        // float.MaxValue.
        using var host=Play.Start("click 建造","type productionSpeed 2","click 应用 1","type productionAmount 1.5","click 应用 2","type fuelConsumption 0","click 应用 5","type eventSpeed 4","click 应用 7");
        var effects=Services.EffectsService; effects.production=new Good("Wood",10);
        Assert.Equal((2f,2f,15),(effects.GetProductionRate(),effects.GetBuildingProductionPreviewRate(),effects.GetProduction().amount));
        Assert.Equal((float.MaxValue,15f),(effects.GetBurningTime(),effects.GetRelicWorkingTime()));
    }
    [Fact] public void DeliveredConstructionSitesAreCompleted() {
        // Only sites with all materials delivered are completed: site 1 reaches progress 1 while
        // site 2 keeps its 0.1.
        using var host=Play.Start("click 建造","click 完成材料已齐的施工");
        var sites=Services.BuildingsService.Constructions;
        Assert.Equal((1f,0.1f),(sites[1].BuildingState.buildingProgress,sites[2].BuildingState.buildingProgress));
        // A second run finds no eligible site and reports it.
        host.Do("click 完成材料已齐的施工");
        Assert.StartsWith("完成材料已齐的施工：没有材料已送齐的施工",host.Status);
        // With the first switch on, completion runs on each tick, so marking site 2 delivered and
        // waiting 1.1 seconds finishes it.
        host.Do("click 已关闭 1"); sites[2].BuildingState.goodsDelivered=true; host.Do("wait 1.1");
        Assert.True(sites[2].IsFinished());
    }
    [Fact] public void DepletionFlagsKeepChargesAndOresAreRefilled() {
        // Clicks on the second off switch label turn on the flags checked below. Deposits and
        // lakes keep their charges while the tree still loses one, until a third click stops that
        // too.
        using var host=Play.Start("click 建造","click 已关闭 2","click 已关闭 2");
        NaturalResource tree=new NaturalResource{charges=2}; var deposit=new ResourceDeposit{charges=2}; var lake=new Lake{charges=2};
        tree.RemoveCharge(); deposit.RemoveCharge(); lake.RemoveCharge();
        Assert.Equal((1,2,2),(tree.charges,deposit.charges,lake.charges));
        host.Do("click 已关闭 2"); tree.RemoveCharge();
        Assert.Equal(1,tree.charges);
        // With the extra charge set to zero, only the main charge can be taken, leaving 3.
        var ore=Services.OreService.Ore[6]; ore.State.extraCharges[0]=0;
        Assert.Equal((true,false),(ore.RemoveMainCharge(0),ore.RemoveExtraCharge(0)));
        Assert.Equal(3,ore.State.mainCharges[0]);
        // Refilling restores every main charge to 10 and the extra charge to 5.
        host.Do("click 补满现存矿脉");
        Assert.Equal(new[]{10,10},ore.State.mainCharges); Assert.Equal(new[]{5},ore.State.extraCharges);
    }
    [Fact] public void TraderStaysIsRestockedLeavesAndIsSummoned() {
        // After the switch is turned on and stock is set to 60, engine time moves to 50 and one
        // tick passes. The visit's arrival time then reads 50 and every good holds 60.
        using var host=Play.Start("click 商人","click 已关闭","type traderStock 60","click 应用");
        var trade=Services.StateService.State.trade; Services.StateService.State.engine.time=50; host.Do("wait 1.1");
        Assert.Equal(50,trade.visit.arrivalTime); Assert.All(trade.visit.goods,g => Assert.Equal(60,g.amount));
        // A random visit is refused while a trader is present. After the trader is sent away with
        // confirmation, the visit is null.
        host.Do("click 召唤商人","click 随机商人到访");
        Assert.Equal("随机商人到访：当前商人尚未离开，请先让其离开。",host.Status);
        host.Do("click 到访","click 让当前商人离开","click 确认执行");
        Assert.Null(trade.visit);
        // Summoning a chosen trader needs a trade post and no transaction lock. It fails without
        // the post and brings the Smuggler once the post is back.
        Services.TradeService.tradePost=false; host.Do("click 召唤商人","click 走私者","click 所选商人立即到访");
        Assert.Equal("所选商人立即到访：需要贸易站，且当前没有交易锁定。",host.Status);
        Services.TradeService.tradePost=true; host.Do("click 所选商人立即到访");
        Assert.Equal("Smuggler",trade.visit.trader);
    }
    [Fact] public void RestockGoesThroughTheOpenTradeWindowOnlyWhileNoOtherOwnerHoldsTheLock() {
        using var host=Play.Start("click 商人");
        // A trade panel with 5 Wood offered is built by hand. It is registered both as a lock
        // holder and as TraderPanel.Instance, which the actions treat as an open trade window.
        var visit=Services.StateService.State.trade.visit; var goods=new TradingGoodsPanel();
        goods.Offer.goods["Wood"]=new TradingGood(new Good("Wood",40)){offeredAmount=5};
        var panel=new TraderPanel{traderPanel=goods,visit=visit,mainParent=new GameObject()};
        var locks=Services.TradeService.transactionsLock.locks; locks.Add(panel); TraderPanel.Instance=panel;
        try {
            // With the panel as the only lock holder, restocking to 50 updates both the visit and
            // the panel. Offered Wood shows 45, which is 50 less the 5 already offered, and
            // Berries shows 50.
            host.Do("type traderStock 50","click 应用");
            Assert.Equal((50,45,50),(visit.goods[0].amount,goods.Offer.goods["Wood"].storageAmount,goods.Offer.goods["Berries"].storageAmount));
            // A second lock holder blocks the restock, and the visit stays at 50.
            locks.Add(new object()); host.Do("type traderStock 70","click 应用");
            Assert.Equal("现有每种商品补至至少：交易被其他操作锁定，请结束该操作后补货。",host.Status); Assert.Equal(50,visit.goods[0].amount);
            // The trader cannot be sent away while the trade window is open.
            host.Do("click 让当前商人离开","click 确认执行");
            Assert.Equal("让当前商人离开：请先关闭原生交易窗口。",host.Status);
        } finally { TraderPanel.Instance=null; }
    }
    [Fact] public void PriceIntervalAndRouteSettingsScaleTheTradeValues() {
        // A buy factor of 2 makes 10 Wood cost 20, and a sell factor of 0.5 values it at 5. An
        // interval duration of 2 gives a rate of 0.5, and a route cost of 3 turns 2 fuel into 6.
        using var host=Play.Start("click 商人","click 价格","type buyPrice 2","click 应用 1","type sellPrice 0.5","click 应用 2","type traderInterval.duration 2","click 应用 3","type routeCost 3","click 应用 6");
        var trade=Services.TradeService; var effects=Services.EffectsService; effects.routesFuel=new Good("Wood",2);
        Assert.Equal((20f,5f,20f),(trade.GetBuyValueInCurrency("Wood",10),trade.GetValueInCurrency("Wood",10),trade.GetValueInCurrency(Game.Catalog.effects[0],10)));
        Assert.Equal((0.5f,6),(effects.GetTraderIntervalRate(),effects.GetTradeRoutesFuel().amount));
        Assert.Contains("商人到访等待时间倍率\n当前  2",host.Shown());
    }
    [Fact] public void WaterIsFilledAndBlightAndCorruptionAreStopped() {
        using var host=Play.Start("click 雨水","type waterCapacity 2","click 应用","click 补满 清水","click 已关闭 1","click 已关闭 1","click 已关闭 1","click 清除现有囊肿","click 清零炉火腐化");
        Assert.Equal((100,100),(Services.RainpunkService.CountTanksCapacity(Game.Catalog.Waters[0]),Stock("ClearWater")));
        // With the first switch on, removals for water production leave stock at 100, while manual
        // removals still apply, taking it from 100 to 90.
        Services.StorageService.Remove(new Good("ClearWater",10),StorageOperationType.WaterProduction); Assert.Equal(100,Stock("ClearWater"));
        Services.StorageService.Remove(new Good("ClearWater",10),StorageOperationType.Manual); Assert.Equal(90,Stock("ClearWater"));
        // Water no longer spawns blight, and frame corruption is 0 even on a fresh BlightService
        // that has corruption set.
        Assert.False(Services.RainpunkService.IsWaterSpawningBlight()); Assert.Equal(0,new BlightService{corruption=1}.CalculateFrameCorruption());
        var blight=Services.BuildingsService.BuildingsBlights[0];
        Assert.Equal((0,0,0f),(blight.activeCysts,blight.inactiveCysts,Services.BuildingsService.Hearths[5].state.corruption));
    }
    [Fact] public void SpeedAndSeasonsChange() {
        // Switching the season and advancing it both need confirmation: Storm is followed by
        // Drizzle.
        using var host=Play.Start("click 时间","type speed 2","click 应用","click 切换季节：Storm","click 确认执行");
        var time=Services.TimeScaleService; var gameplay=Services.StateService.State.gameplay;
        Assert.Equal(Season.Storm,gameplay.season);
        host.Do("click 进入下一季节","click 确认执行");
        Assert.Equal(Season.Drizzle,gameplay.season);
        // The first F8 press gives scale 2. After the second press this fact holds its own pause
        // lock, so setting speed 3 is refused.
        host.Do("key F8"); Assert.Equal(2,time.Scale.Value);
        host.Do("key F8"); time.Lock(this); host.Do("type speed 3","click 应用");
        Assert.Equal("游戏速度（菜单暂停时显示收起后速度）：游戏仍有其他暂停锁，未修改速度。",host.Status);
    }
    [Fact] public void OrdersEventsAndGladesAreCompletedAndRevealed() {
        // Only the chosen order is completed, relic 3 is worked to 1, and revealing the Dangerous
        // glade discovers only the first glade.
        using var host=Play.Start("click 时间","click 完成：Order.Supplies","click 确认执行","click 完成工作：遗迹","click 揭示 Dangerous","click 确认执行");
        var state=Services.StateService.State; var relics=Services.BuildingsService.Relics;
        Assert.Equal((true,false),(state.orders[0].completed,state.orders[1].completed));
        Assert.Equal((1f,true,false),(relics[3].state.workProgress,state.glades[0].wasDiscovered,state.glades[1].wasDiscovered));
        // A relic whose goods are not delivered is refused. Once its goods are delivered, a
        // pending order state still blocks it and its progress stays at 0.
        host.Do("click 完成工作：雨力钻机");
        Assert.Equal("完成工作：雨力钻机：请先将事件材料送齐。",host.Status);
        relics[4].state.goodsDelivered=true; relics[4].state.order=new OrderState(); host.Do("click 完成工作：雨力钻机");
        Assert.Equal("完成工作：雨力钻机：此事件还有未完成的订单条件。",host.Status); Assert.Equal(0,relics[4].state.workProgress);
    }
    [Fact] public void PermanentProgressChangesIsSavedAndUpgradesFollowTheirBranch() {
        // Adding 30 to 100 gives 130, and removing 500 is refused as more than the balance. The
        // new value appears in the save text, and a config flag records that permanent progress
        // was changed.
        using var host=Play.Start("click 永久进度","click 食物储备","type meta.amount 30","click 增加永久资源","click 确认执行","type meta.amount 500","click 减少永久资源","click 确认执行");
        var meta=MainController.Instance.MetaStateService;
        Assert.Equal("减少永久资源：数量无效、余额不足或超过整数范围。",host.Status);
        Assert.Equal(130,meta.state.currencies["FoodStockpiles"]); Assert.Contains("\"FoodStockpiles\":130",meta.lastSave);
        Assert.True(host.Plugin.Config.Bind("Progress","PermanentModified",false,"").Value);
        // Archive needs Granary, from the same branch, to be unlocked first. After both are
        // unlocked in order, the unlocked list matches the embark bonuses and level 2 is applied
        // with confirmation.
        host.Do("leave","click 解锁：档案馆","click 确认执行");
        Assert.Equal("解锁：档案馆：请先解锁同一分支的前置升级。",host.Status);
        host.Do("click 解锁：粮仓","click 确认执行","click 解锁：档案馆","click 确认执行","type metaLevel 2","click 应用","click 确认执行");
        Assert.Equal(new[]{"Granary","Archive"},meta.Capital.unlockedUpgrades); Assert.Equal(meta.Capital.unlockedUpgrades,meta.state.embarkBonuses);
        Assert.Equal(2,meta.Level.level);
    }
}
}
