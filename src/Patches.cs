/*
 * Installs Harmony patches that let per-save settings reshape the game. Init routes input methods
 * to MenuInput hooks, adds a save property to GameState serialization through SaveContract, and
 * attaches postfixes that scale or override effect values and prefixes that skip depletion,
 * penalties, departures or deaths. Hooks read settings through Active, so nothing changes until a
 * valid session is ready. Each target's outcome is recorded in Status, and a missing method is
 * logged rather than thrown.
 */
using Cysharp.Threading.Tasks;
using Eremite.Characters.Villagers;
using Eremite.MapObjects; using Eremite.Model; using Eremite.Model.State;
using Eremite.Services; using HarmonyLib; using Newtonsoft.Json; using Newtonsoft.Json.Serialization;
using System; using System.Collections.Generic; using System.Linq; using System.Reflection;
using UnityEngine.EventSystems; using Object=UnityEngine.Object;
namespace StormControl {
public static class Patches {
    /// <summary>
    /// Keyed by "Type.Method": true once every matching overload was patched, false if lookup or
    /// patching threw.
    /// </summary>
    public static readonly Dictionary<string,bool> Status=new Dictionary<string, bool>();
    static Harmony harmony;
    /// <summary>
    /// EffectsService method name to the settings key FloatResult multiplies by; both production
    /// rate methods share productionSpeed.
    /// </summary>
    static readonly Dictionary<string,string> Floats=new Dictionary<string, string>{{"GetProductionRate","productionSpeed"},{"GetBuildingProductionPreviewRate","productionSpeed"},
        {"GetConstructionRate","constructionSpeed"},{"GetConstructionCostRate","constructionCost"},{"GetActorSpeed","moveSpeed"},{"GetTradeRoutesSpeed","routeSpeed"},
        {"GetTraderIntervalRate","traderInterval"},{"GetNewcomersIntervalRate","newcomersInterval"},{"GetHearthSacraficeRate","sacrificeConsumption"}};
    /// <summary>
    /// Null until the game is ready and the session is not marked invalid, so hooks then leave game
    /// values unchanged.
    /// </summary>
    static SessionData Active => Game.Ready && Game.Session?.Invalid!=true ? Game.Session : null;

    /// <summary>
    /// Add and InputPatch use the stored Harmony instance, and StateType must be set before the
    /// resolver patch can recognise GameState.
    /// </summary>
    public static void Init(Harmony h) {
        harmony=h; SaveContract.StateType=typeof(GameState);
        InputPatch(typeof(EventSystem),"Update","AllowNative");
        InputPatch(typeof(GameInputService),"UpdateGamePointer","AllowNative");
        foreach(var n in new[]{"IsWorldClicked","IsWorldMouse","IsWorldMouseDown","IsWorldMouseUp","IsWorldDragging","GetMouseButtonDown","GetMouseButtonRaw","GetMouseButtonDownRaw","GetMouseButtonUpRaw","WasTriggered","WasCanceled","GetKey","GetKeyDown","IsVectorTriggering"}) InputPatch(typeof(InputService),n,"FalseWhileCaptured");
        foreach(var n in new[]{"IsOverUI","IsLocked","IsCancelLocked"}) InputPatch(typeof(InputService),n,"TrueWhileCaptured");
        foreach(var n in new[]{"GetMouseScrollDelta","GetAxisValue"}) InputPatch(typeof(InputService),n,"ZeroWhileCaptured");
        InputPatch(typeof(InputService),"GetVectorValue","VectorWhileCaptured");

        Add(typeof(DefaultContractResolver),"CreateProperties","Properties");
        // The GameState contract may already be cached from before CreateProperties was patched,
        // so the property is also added directly; AddProperty ignores a second addition.
        var gameContract=(JsonObjectContract)new JsonSerializer().ContractResolver.ResolveContract(typeof(GameState));
        SaveContract.AddProperty(typeof(GameState),gameContract.Properties);
        foreach(var n in Floats.Keys) Add(typeof(EffectsService),n,"FloatResult");
        Add(typeof(EffectsService),"GetProduction","Production");
        Add(typeof(EffectsService),"GetTradeRoutesFuel","RouteCost");
        // Prefixes returning false skip the charge removal entirely, so the node keeps its
        // charges.
        foreach(var t in new[]{typeof(NaturalResource),typeof(ResourceDeposit),typeof(Lake)}) Add(t,"RemoveCharge","KeepCharge",prefix:true);
        Add(typeof(Ore),"RemoveMainCharge","KeepOreMain",prefix:true); Add(typeof(Ore),"RemoveExtraCharge","KeepOreExtra",prefix:true);
        Add(typeof(EffectsService),"GetActorCapacity","Capacity"); Add(typeof(EffectsService),"GetHouseCapacity","Housing");
        Add(typeof(EffectsService),"GetChanceForNoConsumption","Food"); Add(typeof(EffectsService),"GetBurningTime","BurningTime"); Add(typeof(EffectsService),"GetRelicWorkingTime","RelicTime");
        Add(typeof(ReputationService),"AddReputationPenalty","Penalty",prefix:true); Add(typeof(HostilityService),"ChangePoints","Hostility",prefix:true);
        Add(typeof(ResolveService),"CalculateTargetResolve","ResolveTarget"); Add(typeof(ResolveService),"Leave","Leave",prefix:true); Add(typeof(Villager),"DieAsync","Die",prefix:true);
        Add(typeof(BlightService),"CalculateFrameCorruption","Corruption"); Add(typeof(RainpunkService),"IsWaterSpawningBlight","Blight");
        Add(typeof(RainpunkService),"CountTanksCapacity","TankCapacity"); Add(typeof(StorageService),"Remove","RemoveGood",prefix:true);
        Add(typeof(TimeScaleService),"SpeedUp","SpeedStep",prefix:true); Add(typeof(TimeScaleService),"SlowDown","SpeedStep",prefix:true);
        // The first-parameter type separates GetValueInCurrency overloads: the string one goes to
        // SellPrice, the EffectModel one to BuyPrice.
        Add(typeof(TradeService),"GetValueInCurrency","SellPrice",filter:m=>m.GetParameters().Length==2&&m.GetParameters()[0].ParameterType==typeof(string));
        Add(typeof(TradeService),"GetBuyValueInCurrency","BuyPrice",filter:m=>m.GetParameters().Length==2&&m.GetParameters()[0].ParameterType==typeof(string));
        Add(typeof(TradeService),"GetValueInCurrency","BuyPrice",filter:m=>m.GetParameters().Length==2&&m.GetParameters()[0].ParameterType==typeof(EffectModel));
        // The type is looked up by name in every loaded assembly, so the block is installed only
        // where it exists.
        foreach(var a in AppDomain.CurrentDomain.GetAssemblies()) { var t=a.GetType("Steamworks.SteamUserStats"); if(t!=null) Add(t,"UploadLeaderboardScore","BlockScore",prefix:true); }
    }
    /// <summary>
    /// Patches every declared overload named name that passes filter, static or not, as a prefix or
    /// postfix using the hook method.
    /// </summary>
    static void Add(Type type,string name,string hook,bool prefix=false,Func<MethodInfo,bool> filter=null) {
        var key=type.Name+"."+name;
        try { var ms=type.GetMethods(BindingFlags.Static|BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly).Where(m=>m.Name==name&&(filter==null||filter(m))).ToArray(); if(ms.Length==0) throw new MissingMethodException(key);
              foreach(var m in ms) harmony.Patch(m,prefix?new HarmonyMethod(typeof(Patches),hook):null,prefix?null:new HarmonyMethod(typeof(Patches),hook)); Status[key]=true;
        } catch(Exception ex) { Status[key]=false; Plugin.Live?.Warn(key+": "+ex.Message); }
    }
    static void InputPatch(Type type,string name,string hook) {
        var key=type.Name+"."+name;
        try { var ms=type.GetMethods(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly).Where(m=>m.Name==name).ToArray(); if(ms.Length==0) throw new MissingMethodException(key);
              foreach(var m in ms) harmony.Patch(m,prefix:new HarmonyMethod(typeof(MenuInput),hook)); Status[key]=true;
        } catch(Exception ex) { Status[key]=false; Plugin.Live?.Warn(key+": "+ex.Message); }
    }
    static void Properties(Type type,ref IList<JsonProperty> __result) => SaveContract.AddProperty(type,__result);
    /// <summary>
    /// __originalMethod tells which patched method ran, so one postfix serves every Floats entry;
    /// e.g. GetActorSpeed with moveSpeed 2 doubles speed.
    /// </summary>
    static void FloatResult(MethodBase __originalMethod,ref float __result) { var s=Active; if(s!=null) __result=Numbers.ScaleFloat(__result,s.Get(Floats[__originalMethod.Name])); }
    static void Production(ref Good __result) { var s=Active; if(s!=null) __result.amount=Numbers.ScaleInt(__result.amount,s.Get("productionAmount")); }
    static void RouteCost(ref Good __result) { var s=Active; if(s!=null) __result.amount=Numbers.ScaleInt(__result.amount,s.Get("routeCost")); }
    /// <summary>
    /// Trees follow noTreeDepletion while deposits and lakes follow noResourceDepletion; returning
    /// true lets the original remove the charge.
    /// </summary>
    static bool KeepCharge(object __instance) { return __instance is NaturalResource ? Active?.Flag("noTreeDepletion")!=true : Active?.Flag("noResourceDepletion")!=true; }
    /// <summary>
    /// With noOreDepletion the removal is skipped and the result only reports whether charge slot
    /// __0 still holds any charges.
    /// </summary>
    static bool KeepOreMain(Ore __instance,int __0,ref bool __result) { if(Active?.Flag("noOreDepletion")!=true) return true; __result=__instance.State.mainCharges[__0]>0; return false; }
    static bool KeepOreExtra(Ore __instance,int __0,ref bool __result) { if(Active?.Flag("noOreDepletion")!=true) return true; __result=__instance.State.extraCharges[__0]>0; return false; }
    /// <summary>
    /// Scaled capacity is kept at least 1; e.g. 10 times 0.01 rounds to 0 and becomes 1.
    /// </summary>
    static void Capacity(ref int __result) { var s=Active; if(s!=null) __result=Math.Max(1,Numbers.ScaleInt(__result,s.Get("carry"))); }
    /// <summary>
    /// Summed as long so a large bonus clamps at int.MaxValue instead of wrapping.
    /// </summary>
    static void Housing(ref int __result) { var s=Active; if(s!=null) __result=(int)Math.Min(int.MaxValue,__result+(long)s.Get("housing",0)); }
    static void Food(ref float __result) { if(Active?.Flag("noFood")==true) __result=1; }
    /// <summary>
    /// Dividing by fuelConsumption means 2 halves burning time; a zero rate yields float.MaxValue
    /// instead of dividing by zero.
    /// </summary>
    static void BurningTime(ref float __result) { var s=Active; if(s!=null) { var r=s.Get("fuelConsumption"); __result=r==0?float.MaxValue:Numbers.ScaleFloat(__result,1/r); } }
    static void RelicTime(ref float __result) { var s=Active; if(s!=null) __result=Math.Max(.01f,Numbers.ScaleFloat(__result,1/s.Get("eventSpeed"))); }
    /// <summary>
    /// Skipped only when locked and the amount is positive, so reductions still apply; Hostility
    /// follows the same rule.
    /// </summary>
    static bool Penalty(float __0) => Active?.Flag("lockImpatience")!=true || !(__0>0);
    static bool Hostility(int __0) => Active?.Flag("lockHostility")!=true || !(__0>0);
    /// <summary>
    /// The bonus defaults to 0 and the sum is clamped to float range; with lockResolve the target
    /// is then raised to resolveFloor, never lowered.
    /// </summary>
    static void ResolveTarget(ref float __result) { var s=Active; if(s!=null) { __result=(float)Math.Max(float.MinValue,Math.Min(float.MaxValue,__result+s.Get("resolveBonus",0))); if(s.Flag("lockResolve")) __result=Math.Max(__result,(float)s.Get("resolveFloor",0)); } }
    static bool Leave() => Active?.Flag("noLeave")!=true;
    static bool Die(ref UniTask __result) { if(Active?.Flag("noDeath")!=true) return true; __result=UniTask.CompletedTask; return false; }
    static void Corruption(ref float __result) { if(Active?.Flag("noCorruption")==true) __result=0; }
    static void Blight(ref bool __result) { if(Active?.Flag("noBlight")==true) __result=false; }
    static void TankCapacity(ref int __result) { var s=Active; if(s!=null) __result=Numbers.ScaleInt(__result,s.Get("waterCapacity")); }
    /// <summary>
    /// Harmony binds good and type by parameter name; zeroing the ref amount first makes
    /// water-production removals take nothing.
    /// </summary>
    static void RemoveGood(ref Good good,StorageOperationType type) { if(Active?.Flag("noWater")==true && type==StorageOperationType.WaterProduction) good.amount=0; }
    static void SellPrice(ref float __result) { var s=Active; if(s!=null) __result=Numbers.ScaleFloat(__result,s.Get("sellPrice")); }
    static void BuyPrice(ref float __result) { var s=Active; if(s!=null) __result=Numbers.ScaleFloat(__result,s.Get("buyPrice")); }
    static bool BlockScore()=>!Plugin.Live || !Plugin.Live.BlockScores;
    /// <summary>
    /// Standard speeds go to the original; an off-list scale jumps to the nearest listed speed that
    /// way, e.g. with speeds 1, 2 and 3, 1.5 becomes 2 on SpeedUp and 1 on SlowDown, and stays put
    /// if none lies that way.
    /// </summary>
    static bool SpeedStep(TimeScaleService __instance,MethodBase __originalMethod) {
        var current=__instance.Scale.Value;
        if(TimeScaleService.Speeds.Contains(current)) return true;
        var targets=TimeScaleService.Speeds.Where(s=>__originalMethod.Name=="SpeedUp"?s>current:s<current).ToArray();
        if(targets.Length>0) __instance.Change(__originalMethod.Name=="SpeedUp"?targets.Min():targets.Max());
        return false;
    }
}
}
