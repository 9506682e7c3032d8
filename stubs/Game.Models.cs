// Stand-in for the host game (Eremite.*): its catalog models, not the game's code. Plain data that the host fills
// with object initialisers; Name (the engine object's name) is the id the stores use.
using System.Linq; using Eremite.Buildings; using Eremite.Controller; using Eremite.Model; using Eremite.Model.Orders;
using Eremite.Model.Trade; using Eremite.Model.WorldMap; using Eremite.WorldMap;
namespace Eremite {
public class SO : UnityEngine.Object {
    public string Name => name;
    public LocaText displayName;
    /// <summary>Content of a paid add-on; the stand-in owns none, so it is never accessible.</summary>
    public bool requiresDlc;
    public bool HasAccessTo() => !requiresDlc;
}
public class ReactiveProperty<T> { public T Value; }
}
namespace Eremite.Model {
/// <summary>
/// Holds the shown text itself, whereas the game's LocaText keeps a key and looks up its text in
/// the current language.
/// </summary>
public class LocaText { public string Text { get; set; } }
public struct Good { public string name; public int amount; public Good(string name,int amount) { this.name=name; this.amount=amount; } }
public struct MetaCurrency { public string name; public int amount; public MetaCurrency(string name,int amount) { this.name=name; this.amount=amount; } }
public enum StorageOperationType { Manual, Depot, WaterProduction }
public enum ReputationChangeSource { Config }
public enum EffectContextType { Village }
public enum Season { Drizzle, Clearance, Storm }
public class GoodModel : SO {}
public class RaceModel : SO {}
public class WaterModel : SO { public GoodModel good; }
public class MetaCurrencyModel : SO { public string DisplayName => displayName.Text; }
public class HostilityLevel { public int pointsToLeave; }
public class HostilityDifficulty { public HostilityLevel[] levels; }
/// <summary>Applying adds a stack to the settlement's perks, removing takes one away.</summary>
public class EffectModel : SO {
    public LocaText description; public bool IsPerk=true, locked; public int maxStacks=int.MaxValue;
    public string DisplayName => displayName.Text; public string Description => description?.Text;
    int Stacks => GameController.State.perks.TryGetValue(Name,out int n)?n:0;
    public bool CanBeDrawn() => Stacks<maxStacks;
    public bool IsUnlocked() => !locked;
    /// <summary>
    /// Only the perk count changes, and context, owner and id are ignored. In the game, applying an
    /// effect also puts its bonus into play, so Comfort raises no resolve here.
    /// </summary>
    public void Apply(EffectContextType context,string owner,int id) => GameController.State.perks[Name]=Stacks+1;
    public void Remove(EffectContextType context,string owner,int id) => GameController.State.perks[Name]=Stacks-1;
}
public class Settings {
    public GoodModel[] Goods={}; public RaceModel[] Races={}; public BuildingModel[] Buildings={}; public WaterModel[] Waters={};
    public EffectModel[] effects={}; public TraderModel[] traders={}; public MetaCurrencyModel[] metaCurrencies={};
    public CapitalStructureModel[] capitalStructures={}; public OrderModel[] orders={};
    public GoodModel GetGood(string name) => Goods.FirstOrDefault(g => g.Name==name);
    public OrderModel GetOrder(string name) => orders.FirstOrDefault(o => o.Name==name);
}
}
namespace Eremite.Model.Effects {
public class GlobalResolveEffectEffectModel : EffectModel {}
public class GlobalProductionRateEffectModel : EffectModel {}
public class RaceResolveEffectEffectModel : EffectModel {}
public class VillagersSpeedEffectModel : EffectModel {}
}
namespace Eremite.Model.Trade {
public class TraderModel : SO { public Good[] goods={}; }
}
namespace Eremite.Model.Orders {
public class OrderModel : SO {}
public class OrderState { public string model; public bool started, completed, isFailed; }
}
namespace Eremite.Model.Configs {
/// <summary>The experience each meta level needs.</summary>
public class MetaConfig { public int[] levels={}; }
}
namespace Eremite.WorldMap {
public class CapitalUpgradeModel : SO { public int requiredLevel; }
}
namespace Eremite.Model.WorldMap {
public class CapitalStructureModel : SO { public CapitalUpgradeModel[] upgrades={}; }
}
namespace Eremite.Buildings {
public class BuildingModel : SO {}
}
