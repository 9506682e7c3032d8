// Stand-in for the host game (Eremite.*): the objects on the settlement's map, its villagers, the native trade
// window and the meta tools, not the game's code. Plain state that the host places and the members read back.
using System.Collections.Generic; using Cysharp.Threading.Tasks; using Eremite.Controller; using Eremite.Model;
using Eremite.Model.Orders; using Eremite.Model.State; using Eremite.WorldMap; using UnityEngine;
namespace Eremite.Buildings {
public class BuildingState { public float buildingProgress; public bool goodsDelivered; }
/// <summary>A construction site: finished at progress 1.</summary>
public class Building : Object {
    public BuildingState BuildingState=new BuildingState();
    public bool IsFinished() => BuildingState.buildingProgress>=1;
    public bool AllGoodsDelivered() => BuildingState.goodsDelivered;
}
public class RelicState { public bool investigationStarted, goodsDelivered; public float workProgress; public OrderState order; }
/// <summary>A glade event: its investigation is finished at work progress 1.</summary>
public class Relic : Object {
    public BuildingModel model; public RelicState state=new RelicState();
    public bool IsInvestigationStarted() => state.investigationStarted; public bool IsInvestigationFinished() => state.workProgress>=1;
    public bool AllRelicGoodsDelivered() => state.goodsDelivered;
    public bool HasOrder() => state.order!=null; public bool IsOrderCompleted() => state.order.completed;
}
public class HearthState { public float corruption; }
public class Hearth { public HearthState state=new HearthState(); }
public class BuildingBlight {
    public int activeCysts, inactiveCysts;
    public int GetActiveCysts() => activeCysts; public int GetInactiveCysts() => inactiveCysts;
    public void ForceAllCystsRemoval() { activeCysts=0; inactiveCysts=0; }
}
}
namespace Eremite.MapObjects {
public class NaturalResource { public int charges; public void RemoveCharge() => charges--; }
public class ResourceDeposit { public int charges; public void RemoveCharge() => charges--; }
public class Lake { public int charges; public void RemoveCharge() => charges--; }
public class OreModel { public int[] mainCharges, extraChargesLevels; }
public class OreState { public int[] mainCharges, extraCharges; }
/// <summary>Removing a charge reports whether that vein has charges left.</summary>
public class Ore {
    public OreModel Model; public OreState State;
    public bool RemoveMainCharge(int index) => --State.mainCharges[index]>0;
    public bool RemoveExtraCharge(int index) => --State.extraCharges[index]>0;
}
}
namespace Eremite.Characters.Villagers {
public class Villager {
    public string race;
    public UniTask DieAsync() { GameController.State.villagers.Remove(this); return UniTask.CompletedTask; }
}
}
namespace Eremite.Buildings.UI.Trade {
public class TradingGood { public int storageAmount, offeredAmount; public TradingGood(Good good) { storageAmount=good.amount; } }
public class TradingOffer { public Dictionary<string,TradingGood> goods=new Dictionary<string,TradingGood>(); }
/// <summary>The goods side of the native trade window. It draws nothing, so hiding and refreshing change nothing.</summary>
public class TradingGoodsPanel : Object { public TradingOffer Offer=new TradingOffer(); public void HideSlider() {} public void Refresh() {} }
/// <summary>The native trade window: open while its main parent is active. The host or a test sets Instance.</summary>
public class TraderPanel : Object {
    public static TraderPanel Instance;
    public TradingGoodsPanel traderPanel; public TraderVisitState visit; public GameObject mainParent;
    GameObject GetMainParent() => mainParent;
    void UpdateOffer() {}
}
}
namespace Eremite.Tools.Runtime {
public static class MetaRuntimeTools {
    static MetaState Meta => MainController.Instance.MetaStateService.state;
    public static void SetLevel(int level) => Meta.level.level=level;
    public static void Unlock(CapitalUpgradeModel upgrade) => Meta.capital.unlockedUpgrades.Add(upgrade.Name);
}
}
