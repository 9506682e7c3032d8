// Stand-in for the host game (Eremite.*): its controllers and services, not the game's code. Only the members the
// plug-in calls, patches or finds by reflection. Each keeps plain state (mostly in the settlement's GameState) and
// reads it back; nothing is simulated. Settlement services exist only while GameController.Instance is set; the
// catalog and the meta services live in MainController, also outside a settlement.
using System; using System.Collections.Generic; using System.Linq;
using Eremite.Buildings; using Eremite.Characters.Villagers; using Eremite.Controller; using Eremite.MapObjects;
using Eremite.Model; using Eremite.Model.Configs; using Eremite.Model.Orders; using Eremite.Model.State; using Eremite.Model.Trade;
using Eremite.Services; using Newtonsoft.Json; using UnityEngine;
namespace Eremite {
public class Serviceable {
    static GameServices Current => GameController.Instance.GameServices;
    protected static Eremite.Model.Settings Settings => MainController.Instance.Settings;
    protected static IMetaStateService MetaStateService => MainController.Instance.MetaStateService;
    protected static IMetaEconomyService MetaEconomyService => MainController.Instance.MetaEconomyService;
    protected static IIronmanService IronmanService => MainController.Instance.IronmanService;
    protected static IOreService OreService => Current.OreService;
    protected static IStorageService StorageService => Current.StorageService;
    protected static IReputationService ReputationService => Current.ReputationService;
    protected static IResolveService ResolveService => Current.ResolveService;
    protected static IHostilityService HostilityService => Current.HostilityService;
    protected static IVillagersService VillagersService => Current.VillagersService;
    protected static IRacesService RacesService => Current.RacesService;
    protected static INewcomersService NewcomersService => Current.NewcomersService;
    protected static IGameContentService GameContentService => Current.GameContentService;
    protected static IPerksService PerksService => Current.PerksService;
    protected static IReputationRewardsService ReputationRewardsService => Current.ReputationRewardsService;
    protected static ICornerstonesService CornerstonesService => Current.CornerstonesService;
    protected static IBuildingsService BuildingsService => Current.BuildingsService;
    protected static ITradeService TradeService => Current.TradeService;
    protected static IRainpunkService RainpunkService => Current.RainpunkService;
    protected static ICalendarService CalendarService => Current.CalendarService;
    protected static IOrdersService OrdersService => Current.OrdersService;
    protected static IEffectsService EffectsService => Current.EffectsService;
    protected static ITimeScaleService TimeScaleService => Current.TimeScaleService;
    protected static IInputService InputService => Current.InputService;
    protected static IGameSaveService GameSaveService => Current.GameSaveService;
    protected static IGladesService GladesService => Current.GladesService;
    protected static IGameInputService GameInputService => Current.GameInputService;
}
}
namespace Eremite.Controller {
/// <summary>The loaded settlement; the host sets Instance on entering and clears it on leaving.</summary>
public class GameController {
    public static GameController Instance;
    public static bool IsGameActive => Instance!=null;
    public GameServices GameServices=new GameServices();
    internal static GameState State => Instance.GameServices.StateService.State;
}
public class MainController {
    public static MainController Instance;
    public Settings Settings=new Settings();
    public MetaStateService MetaStateService=new MetaStateService();
    public MetaEconomyService MetaEconomyService=new MetaEconomyService();
    public IronmanService IronmanService=new IronmanService();
}
}
namespace Eremite.Services {
public interface IIronmanService { MetaConfig MetaConfig { get; } }
public interface IMetaStateService { bool Loaded { get; } LevelState Level { get; } CapitalState Capital { get; } void SaveState(); void RebuildEmbarkBonuses(); }
public interface IMetaEconomyService { int GetAmount(MetaCurrencyModel currency); void Add(MetaCurrency currency); void Remove(MetaCurrency currency); }
public interface IOreService { Dictionary<int,Ore> Ore { get; } }
public interface IStorageService { int GetAmount(string good); void Store(Good good,StorageOperationType type); void Remove(Good good,StorageOperationType type); }
public interface IReputationService {
    ReactiveProperty<float> Reputation { get; } ReactiveProperty<float> ReputationPenalty { get; }
    float GetReputationToWin(); float GetReputationPenaltyToLoose(); bool IsGameFinished();
    void AddReputationPoints(float amount,ReputationChangeSource source,string reason);
    void AddReputationPenalty(float amount,ReputationChangeSource source,bool force,string reason);
}
public interface IResolveService { float GetResolveFor(string race); void SetRaceResolve(string race,float resolve); }
public interface IHostilityService { ReactiveProperty<int> Points { get; } ReactiveProperty<int> Level { get; } void ChangePoints(int amount); int GetSourceAmount(string source); }
public interface IVillagersService { void SpawnNewVillager(RaceModel race); int GetRaceAmount(string race); }
public interface IRacesService { bool HasRace(RaceModel race); }
public interface INewcomersService { bool AreNewcomersWaitning(); void ForceNewcomersArrival(); }
public interface IGameContentService { bool IsUnlocked(BuildingModel building); void Unlock(BuildingModel building); }
public interface IPerksService { bool HasPerk(EffectModel effect); int GetStacks(string effect); }
public interface IReputationRewardsService { void GrantWildPick(); bool CanAffordReroll(); void Reroll(); }
public interface ICornerstonesService { RewardPickState GetCurrentPick(); int GetRerollsLeft(); void Reroll(); void GrantExtraPick(int year,string reason); }
public interface IBuildingsService { Dictionary<int,Building> Constructions { get; } Dictionary<int,Relic> Relics { get; } Dictionary<int,Hearth> Hearths { get; } List<BuildingBlight> BuildingsBlights { get; } }
public interface ITradeService {
    bool HasAnyTradePost(); bool IsTradingBlocked(); bool AreTransactionsLocked(); bool IsMainTraderInTheVillage(); TraderVisitState GetCurrentMainVisit();
    void ForceTraderArrival(TraderModel trader); void ForceRandomTraderArrival(); void ForceTraderDeparture();
}
public interface IRainpunkService { int CountTanksCapacity(WaterModel water); int CountWaterLeft(WaterModel water); }
public interface ICalendarService { void SetNewSeason(Season season); }
public interface IOrdersService { List<OrderState> Orders { get; } void CompleteOrder(OrderState order,OrderModel model,bool reward); }
public interface IEffectsService {}
public interface ITimeScaleService { ReactiveProperty<float> Scale { get; } bool IsPaused(); void Lock(object owner); void Release(object owner,bool resume); void Change(float scale,bool force=false,bool silent=false); }
public interface IInputService { bool HasLock(object owner); void LockInput(object owner); void ReleaseInput(object owner); void LockCancel(object owner); void ReleaseCancel(object owner); }
public interface IGameSaveService { ReactiveProperty<bool> IsSaving { get; } void ForceSaveState(GameState state); }
public interface IGladesService { List<GladeState> Glades { get; } Vector2Int GetCenterField(GladeState glade); }
public interface IGameInputService {}

public class GameServices {
    public bool Loaded=true; public StateService StateService=new StateService();
    public OreService OreService=new OreService(); public StorageService StorageService=new StorageService(); public ReputationService ReputationService=new ReputationService();
    public ResolveService ResolveService=new ResolveService(); public HostilityService HostilityService=new HostilityService(); public VillagersService VillagersService=new VillagersService();
    public RacesService RacesService=new RacesService(); public NewcomersService NewcomersService=new NewcomersService(); public GameContentService GameContentService=new GameContentService();
    public PerksService PerksService=new PerksService(); public ReputationRewardsService ReputationRewardsService=new ReputationRewardsService(); public CornerstonesService CornerstonesService=new CornerstonesService();
    public BuildingsService BuildingsService=new BuildingsService(); public TradeService TradeService=new TradeService(); public RainpunkService RainpunkService=new RainpunkService();
    public CalendarService CalendarService=new CalendarService(); public OrdersService OrdersService=new OrdersService(); public EffectsService EffectsService=new EffectsService();
    public TimeScaleService TimeScaleService=new TimeScaleService(); public InputService InputService=new InputService(); public GameSaveService GameSaveService=new GameSaveService();
    public GladesService GladesService=new GladesService(); public GameInputService GameInputService=new GameInputService();
}
public class StateService { public GameState State; }
/// <summary>Base of the stand-in's settlement services: they read and change the loaded settlement's state.</summary>
public abstract class GameService : Serviceable { protected static GameState State => GameController.State; }

public class IronmanService : IIronmanService { public MetaConfig MetaConfig { get; set; }=new MetaConfig(); }
public class MetaStateService : IMetaStateService {
    public MetaState state=new MetaState(); public string lastSave;
    public bool Loaded { get; set; }=true;
    public LevelState Level => state.level; public CapitalState Capital => state.capital;
    public void SaveState() => lastSave=JsonConvert.SerializeObject(state);
    public void RebuildEmbarkBonuses() => state.embarkBonuses=state.capital.unlockedUpgrades.ToList();
}
public class MetaEconomyService : IMetaEconomyService {
    static Dictionary<string,int> Currencies => MainController.Instance.MetaStateService.state.currencies;
    public int GetAmount(MetaCurrencyModel currency) => Currencies.TryGetValue(currency.Name,out int n)?n:0;
    public void Add(MetaCurrency currency) => Currencies[currency.name]=(Currencies.TryGetValue(currency.name,out int n)?n:0)+currency.amount;
    public void Remove(MetaCurrency currency) => Add(new MetaCurrency(currency.name,-currency.amount));
}
public class OreService : IOreService { public Dictionary<int,Ore> Ore { get; }=new Dictionary<int,Ore>(); }
public class StorageService : GameService, IStorageService {
    public int GetAmount(string good) => State.goods.TryGetValue(good,out int n)?n:0;
    public void Store(Good good,StorageOperationType type) => State.goods[good.name]=GetAmount(good.name)+good.amount;
    public void Remove(Good good,StorageOperationType type) => State.goods[good.name]=GetAmount(good.name)-good.amount;
}
public class ReputationService : GameService, IReputationService {
    public ReactiveProperty<float> Reputation => State.reputation; public ReactiveProperty<float> ReputationPenalty => State.reputationPenalty;
    public float GetReputationToWin() => State.reputationToWin; public float GetReputationPenaltyToLoose() => State.reputationPenaltyToLoose;
    public bool IsGameFinished() => Reputation.Value>=GetReputationToWin()||ReputationPenalty.Value>=GetReputationPenaltyToLoose();
    public void AddReputationPoints(float amount,ReputationChangeSource source,string reason) => Reputation.Value+=amount;
    public void AddReputationPenalty(float amount,ReputationChangeSource source,bool force,string reason) => ReputationPenalty.Value+=amount;
}
public class ResolveService : GameService, IResolveService {
    public float GetResolveFor(string race) => State.resolve.TryGetValue(race,out float r)?r:0;
    public void SetRaceResolve(string race,float resolve) => State.resolve[race]=resolve;
    /// <summary>No effects act in the stand-in, so the target is the race's current resolve.</summary>
    public float CalculateTargetResolve(string race) => GetResolveFor(race);
    public void Leave(Villager villager) => State.villagers.Remove(villager);
}
public class HostilityService : GameService, IHostilityService {
    public HostilityDifficulty Difficulty { get; set; }=new HostilityDifficulty{levels=new HostilityLevel[0]};
    public ReactiveProperty<int> Points => State.hostility.points; public ReactiveProperty<int> Level => State.hostility.level;
    public int GetSourceAmount(string source) => State.hostility.sources.TryGetValue(source,out int n)?n:0;
    /// <summary>Points past a level's pointsToLeave move up a level, points below 0 move down one.</summary>
    public void ChangePoints(int amount) {
        Points.Value+=amount; var levels=Difficulty.levels;
        while(Level.Value<levels.Length-1&&Points.Value>=levels[Level.Value].pointsToLeave) { Points.Value-=levels[Level.Value].pointsToLeave; Level.Value++; }
        while(Points.Value<0&&Level.Value>0) { Level.Value--; Points.Value+=levels[Level.Value].pointsToLeave; }
    }
}
public class VillagersService : GameService, IVillagersService {
    /// <summary>
    /// Only adds a villager record with the race's name, whereas the game also creates the villager
    /// in the settlement.
    /// </summary>
    public void SpawnNewVillager(RaceModel race) => State.villagers.Add(new Villager{race=race.Name});
    public int GetRaceAmount(string race) => State.villagers.Count(v => v.race==race);
}
public class RacesService : GameService, IRacesService { public bool HasRace(RaceModel race) => State.races.Contains(race.Name); }
public class NewcomersService : GameService, INewcomersService {
    public bool AreNewcomersWaitning() => State.newcomersWaiting;
    public void ForceNewcomersArrival() => State.newcomersWaiting=true;
}
public class GameContentService : GameService, IGameContentService {
    public bool IsUnlocked(BuildingModel building) => State.unlockedBuildings.Contains(building.Name);
    public void Unlock(BuildingModel building) => State.unlockedBuildings.Add(building.Name);
}
public class PerksService : GameService, IPerksService {
    public bool HasPerk(EffectModel effect) => GetStacks(effect.Name)>0;
    public int GetStacks(string effect) => State.perks.TryGetValue(effect,out int n)?n:0;
}
public class ReputationRewardsService : GameService, IReputationRewardsService {
    public void GrantWildPick() => State.reputationRewards.wildPicks++;
    public bool CanAffordReroll() => StorageService.GetAmount(State.reputationRewards.rerollCost.name)>=State.reputationRewards.rerollCost.amount;
    public void Reroll() { StorageService.Remove(State.reputationRewards.rerollCost,StorageOperationType.Manual); State.reputationRewards.currentPick.rerolls++; }
}
public class CornerstonesService : GameService, ICornerstonesService {
    public RewardPickState GetCurrentPick() => State.cornerstones.currentPick;
    public int GetRerollsLeft() => State.cornerstones.rerollsLeft;
    public void Reroll() { State.cornerstones.rerollsLeft--; State.cornerstones.currentPick.rerolls++; }
    public void GrantExtraPick(int year,string reason) => State.cornerstones.extraPicks.Add(year);
}
/// <summary>The settlement's buildings, placed by the host.</summary>
public class BuildingsService : IBuildingsService {
    public Dictionary<int,Building> Constructions { get; }=new Dictionary<int,Building>(); public Dictionary<int,Relic> Relics { get; }=new Dictionary<int,Relic>();
    public Dictionary<int,Hearth> Hearths { get; }=new Dictionary<int,Hearth>(); public List<BuildingBlight> BuildingsBlights { get; }=new List<BuildingBlight>();
}
public class LockHolder { public List<object> locks=new List<object>(); }
public class TradeService : GameService, ITradeService {
    public bool tradePost, blocked; public float value=1;
    public LockHolder transactionsLock=new LockHolder();
    readonly Random random=new Random();
    public bool HasAnyTradePost() => tradePost; public bool IsTradingBlocked() => blocked;
    public bool AreTransactionsLocked() => transactionsLock.locks.Count>0;
    public bool IsMainTraderInTheVillage() => State.trade.visit!=null&&State.trade.visit.travelProgress>=1;
    public TraderVisitState GetCurrentMainVisit() => State.trade.visit;
    public void ForceTraderArrival(TraderModel trader) => State.trade.visit=new TraderVisitState{trader=trader.Name,goods=trader.goods.ToArray(),travelProgress=1,arrivalTime=State.engine.time};
    public void ForceRandomTraderArrival() => ForceTraderArrival(Settings.traders[random.Next(Settings.traders.Length)]);
    public void ForceTraderDeparture() => State.trade.visit=null;
    /// <summary>
    /// Every good and every effect is worth value per unit whatever it is, whereas in the game each
    /// has its own price.
    /// </summary>
    public float GetValueInCurrency(string good,int amount) => value*amount;
    public float GetValueInCurrency(EffectModel effect,int amount) => value*amount;
    public float GetBuyValueInCurrency(string good,int amount) => value*amount;
}
public class RainpunkService : GameService, IRainpunkService {
    /// <summary>Tank capacity by water model.</summary>
    public Dictionary<string,int> tanks=new Dictionary<string,int>(); public bool spawningBlight;
    public int CountTanksCapacity(WaterModel water) => tanks.TryGetValue(water.Name,out int n)?n:0;
    public int CountWaterLeft(WaterModel water) => StorageService.GetAmount(water.good.Name);
    public bool IsWaterSpawningBlight() => spawningBlight;
}
public class BlightService { public float corruption; public float CalculateFrameCorruption() => corruption; }
public class CalendarService : GameService, ICalendarService { public void SetNewSeason(Season season) => State.gameplay.season=season; }
public class OrdersService : GameService, IOrdersService {
    public List<OrderState> Orders => State.orders;
    /// <summary>
    /// Only sets completed, ignoring model and reward, so nothing is granted, unlike the game,
    /// which hands out the order's rewards when asked.
    /// </summary>
    public void CompleteOrder(OrderState order,OrderModel model,bool reward) => order.completed=true;
}
/// <summary>What the game's own effects give; the plug-in's hooks change the results.</summary>
public class EffectsService : IEffectsService {
    public float rate=1, noConsumptionChance, burningTime=60, relicWorkingTime=60; public int actorCapacity=1, houseCapacity=2; public Good production, routesFuel;
    public float GetProductionRate() => rate; public float GetBuildingProductionPreviewRate() => rate; public float GetConstructionRate() => rate;
    public float GetConstructionCostRate() => rate; public float GetActorSpeed() => rate; public float GetTradeRoutesSpeed() => rate;
    public float GetTraderIntervalRate() => rate; public float GetNewcomersIntervalRate() => rate; public float GetHearthSacraficeRate() => rate;
    public Good GetProduction() => production; public Good GetTradeRoutesFuel() => routesFuel;
    public int GetActorCapacity() => actorCapacity; public int GetHouseCapacity() => houseCapacity;
    public float GetChanceForNoConsumption() => noConsumptionChance; public float GetBurningTime() => burningTime; public float GetRelicWorkingTime() => relicWorkingTime;
}
/// <summary>Scale is 0 while paused. Any owner's lock pauses; Change does nothing while a lock stands.</summary>
public class TimeScaleService : ITimeScaleService {
    public static float[] Speeds={0.5f,1,2,3};
    public ReactiveProperty<float> Scale { get; }=new ReactiveProperty<float>{Value=1};
    readonly List<object> locks=new List<object>(); float speed=1;
    public bool IsPaused() => Scale.Value==0;
    public void Lock(object owner) { if(!locks.Contains(owner)) locks.Add(owner); Scale.Value=0; }
    public void Release(object owner,bool resume) { locks.Remove(owner); if(resume&&locks.Count==0) Scale.Value=speed; }
    public void Change(float scale,bool force=false,bool silent=false) { if(locks.Count>0) return; speed=scale; Scale.Value=scale; }
    public void SpeedUp() { int i=Array.IndexOf(Speeds,Scale.Value); if(i>=0&&i<Speeds.Length-1) Change(Speeds[i+1]); }
    public void SlowDown() { int i=Array.IndexOf(Speeds,Scale.Value); if(i>0) Change(Speeds[i-1]); }
}
public class MouseButtonState { public bool down, up, held; }
/// <summary>The game's reading of the player's input: plain flags the host may set, and the owners of the input locks.</summary>
public class InputService : IInputService {
    public MouseButtonState[] mouseButtons={new MouseButtonState(),new MouseButtonState(),new MouseButtonState()};
    public bool overUI, triggered; public float axis; public Vector2 vector;
    readonly List<object> inputLocks=new List<object>(), cancelLocks=new List<object>();
    public bool HasLock(object owner) => inputLocks.Contains(owner);
    public void LockInput(object owner) => inputLocks.Add(owner); public void ReleaseInput(object owner) => inputLocks.Remove(owner);
    public void LockCancel(object owner) { if(!cancelLocks.Contains(owner)) cancelLocks.Add(owner); } public void ReleaseCancel(object owner) => cancelLocks.Remove(owner);
    public bool IsLocked() => inputLocks.Count>0; public bool IsCancelLocked() => cancelLocks.Count>0; public bool IsOverUI() => overUI;
    public bool IsWorldClicked() => mouseButtons[0].up; public bool IsWorldMouse() => mouseButtons[0].held; public bool IsWorldMouseDown() => mouseButtons[0].down;
    public bool IsWorldMouseUp() => mouseButtons[0].up; public bool IsWorldDragging() => mouseButtons[0].held;
    public bool GetMouseButtonDown(int button) => mouseButtons[button].down; public bool GetMouseButtonRaw(int button) => mouseButtons[button].held;
    public bool GetMouseButtonDownRaw(int button) => mouseButtons[button].down; public bool GetMouseButtonUpRaw(int button) => mouseButtons[button].up;
    public bool WasTriggered() => triggered; public bool WasCanceled() => triggered; public bool GetKey() => triggered; public bool GetKeyDown() => triggered;
    public bool IsVectorTriggering() => triggered;
    public float GetMouseScrollDelta() => axis; public float GetAxisValue() => axis; public Vector2 GetVectorValue() => vector;
}
public class GameInputService : IGameInputService { public int pointerUpdates; public void UpdateGamePointer() => pointerUpdates++; }
/// <summary>Saving writes the state as JSON with Newtonsoft's default serializer.</summary>
public class GameSaveService : IGameSaveService {
    public ReactiveProperty<bool> IsSaving { get; }=new ReactiveProperty<bool>(); public string lastSave;
    public void ForceSaveState(GameState state) => lastSave=JsonConvert.SerializeObject(state);
}
public class GladesService : GameService, IGladesService {
    public List<GladeState> Glades => State.glades;
    public Vector2Int GetCenterField(GladeState glade) => glade.center;
    /// <summary>
    /// Only sets wasDiscovered, whereas the game also opens the glade on the map.
    /// </summary>
    void RevealGlade(GladeState glade) => glade.wasDiscovered=true;
}
}
