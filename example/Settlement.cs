// One small settlement for the game stand-in: its catalog, meta progress, state and buildings, with just enough
// to reach every job of the plug-in's menu.
using System.Collections.Generic; using Eremite.Buildings; using Eremite.Controller; using Eremite.MapObjects;
using Eremite.Model; using Eremite.Model.Configs; using Eremite.Model.Effects; using Eremite.Model.Orders;
using Eremite.Model.State; using Eremite.Model.Trade; using Eremite.Model.WorldMap; using Eremite.Services; using Eremite.WorldMap;
using UnityEngine;
namespace Example {
/// <summary>
/// Builds the one settlement the host plays in. Meta gives the catalog and meta progress that stay
/// while the host is outside the settlement, Map gives the buildings and ores kept across leaving
/// and entering, and NewState gives a fresh state. Enter wires a state and those two services into
/// a new GameController. Catalog names are the ids that state keys use, so "Wood" in NewState must
/// match a GoodModel's name.
/// </summary>
public static class Settlement {
    static LocaText T(string text) => new LocaText{Text=text};
    public static MainController Meta() {
        // Kept in a variable because this one GoodModel is both a catalog good and the good of
        // ClearWaterModel below. RainpunkService.CountWaterLeft follows water.good.Name to the
        // storage key "ClearWater", which NewState fills with 20, so 20 is left against a capacity
        // of 50.
        var water=new GoodModel{name="ClearWater",displayName=T("清水")};
        // Meta progress starts at level 1, which meets the Archive's requiredLevel of 1, with 100
        // FoodStockpiles. Host.Leave clears only GameController.Instance, so these survive a stay
        // outside the settlement.
        return new MainController { Settings=new Settings {
            Goods=new[]{new GoodModel{name="Wood",displayName=T("木材")},new GoodModel{name="Berries",displayName=T("浆果")},new GoodModel{name="Stone",displayName=T("石料")},water},
            Races=new[]{new RaceModel{name="Human",displayName=T("人类")},new RaceModel{name="Beaver",displayName=T("河狸")},new RaceModel{name="Lizard",displayName=T("蜥蜴")}},
            Buildings=new[]{new BuildingModel{name="Workshop",displayName=T("工坊")},new BuildingModel{name="Smelter",displayName=T("冶炼炉")},new BuildingModel{name="Farm",displayName=T("农场")}},
            effects=new EffectModel[]{new GlobalResolveEffectEffectModel{name="Comfort",displayName=T("舒适"),description=T("所有种族决心 +1")},
                new EffectModel{name="LuckyFind",displayName=T("幸运发现"),description=T("采集时偶尔多得一份")}},
            traders=new[]{new TraderModel{name="Merchant",displayName=T("旅商"),goods=new[]{new Good("Wood",40),new Good("Berries",15)}},
                new TraderModel{name="Smuggler",displayName=T("走私者"),goods=new[]{new Good("Stone",25)}}},
            Waters=new[]{new WaterModel{name="ClearWaterModel",good=water}},
            metaCurrencies=new[]{new MetaCurrencyModel{name="FoodStockpiles",displayName=T("食物储备")}},
            capitalStructures=new[]{new CapitalStructureModel{name="Guild",upgrades=new[]{new CapitalUpgradeModel{name="Granary",displayName=T("粮仓")},new CapitalUpgradeModel{name="Archive",displayName=T("档案馆"),requiredLevel=1}}}},
            orders=new[]{new OrderModel{name="Order.Supplies"},new OrderModel{name="Order.Roads"}},
        }, MetaStateService=new MetaStateService{state=new MetaState{level=new LevelState{level=1},currencies={["FoodStockpiles"]=100}}},
        IronmanService=new IronmanService{MetaConfig=new MetaConfig{levels=new[]{0,100,250,500}}} };
    }

    /// <summary>
    /// Returns a new object on each call, so entering without a save never shares state with an
    /// earlier stay. The reroll cost of 10 Wood against 30 in store lets CanAffordReroll pass three
    /// times (30, 20, 10) and fail at 0. A travelProgress of 1 puts the Merchant in the village,
    /// and reputation of 5 of 18 with a penalty of 4 of 30 keeps IsGameFinished false.
    /// </summary>
    public static GameState NewState() => new GameState {
        gameplay=new GameplayState{year=2,season=Season.Drizzle},
        goods={["Wood"]=30,["Berries"]=12,["ClearWater"]=20},
        races={"Human","Beaver"}, resolve={["Human"]=10,["Beaver"]=8},
        villagers={new() {race="Human"},new() {race="Human"},new() {race="Beaver"}},
        unlockedBuildings={"Workshop"}, perks={["Comfort"]=1},
        reputation={Value=5}, reputationPenalty={Value=4}, reputationToWin=18, reputationPenaltyToLoose=30,
        hostility=new HostilityState{points={Value=6},sources={["Villagers"]=4,["Glades"]=2}},
        reputationRewards=new ReputationRewardsState{currentPick=new RewardPickState(),rerollCost=new Good("Wood",10)},
        cornerstones=new CornerstonesState{currentPick=new RewardPickState(),rerollsLeft=2},
        trade=new TradeState{visit=new TraderVisitState{trader="Merchant",goods=new[]{new Good("Wood",40),new Good("Berries",15)},travelProgress=1}},
        orders={new OrderState{model="Order.Supplies",started=true},new OrderState{model="Order.Roads",started=true}},
        glades={new GladeState{dangerLevel="Dangerous",center=new Vector2Int(12,40)},new GladeState{dangerLevel="Forbidden",center=new Vector2Int(70,18)}},
    };

    /// <summary>The buildings and ore veins of the map: they are placed once and stay across leaving and entering.</summary>
    public static (BuildingsService,OreService) Map() {
        // The host calls this once and passes the same pair to every Enter, so the values set here
        // never go through a save and are not reset on entering.
        var buildings=new BuildingsService();
        buildings.Constructions[1]=new Building{name="Farm site",BuildingState={goodsDelivered=true,buildingProgress=0.4f}};
        buildings.Constructions[2]=new Building{name="Smelter site",BuildingState={buildingProgress=0.1f}};
        buildings.Relics[3]=new Relic{name="Ruins",model=new BuildingModel{name="Ruins",displayName=T("遗迹")},state={investigationStarted=true,goodsDelivered=true}};
        buildings.Relics[4]=new Relic{name="Rainpunk Drill",model=new BuildingModel{name="RainpunkDrill",displayName=T("雨力钻机")},state={investigationStarted=true}};
        buildings.Hearths[5]=new Hearth{state={corruption=25}};
        buildings.BuildingsBlights.Add(new BuildingBlight{activeCysts=2,inactiveCysts=1});
        var ores=new OreService();
        // The model allows two main charges of 10 and one extra level of 5. The state has drained
        // the first main charge to 3 and left the second at 10, so 13 of 20 main charges remain,
        // with 1 extra charge.
        ores.Ore[6]=new Ore{Model=new OreModel{mainCharges=new[]{10,10},extraChargesLevels=new[]{5}},State=new OreState{mainCharges=new[]{3,10},extraCharges=new[]{1}}};
        return (buildings,ores);
    }

    /// <summary>
    /// The GameServices field initialisers build fresh services for all but the buildings and ores
    /// passed in. Time-scale locks, input locks and GameSaveService.lastSave therefore start empty
    /// on each entry, which is why Host.Leave keeps its own copy of the save. From level 0 with 6
    /// points, ChangePoints(4) reaches the first level's 10 and moves up to level 1 with 0 points.
    /// </summary>
    public static GameController Enter(GameState state,BuildingsService buildings,OreService ores) => new GameController {
        GameServices=new GameServices {
            StateService=new StateService{State=state}, BuildingsService=buildings, OreService=ores,
            HostilityService=new HostilityService{Difficulty=new HostilityDifficulty{levels=new[]{new HostilityLevel{pointsToLeave=10},new HostilityLevel{pointsToLeave=20},new HostilityLevel{pointsToLeave=40}}}},
            TradeService=new TradeService{tradePost=true}, RainpunkService=new RainpunkService{tanks={["ClearWaterModel"]=50},spawningBlight=true},
        }
    };
}
}
