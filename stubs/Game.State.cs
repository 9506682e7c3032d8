// Stand-in for the host game (Eremite.*): the settlement's and the meta progress's saved state, not the game's
// code. Plain fields that the stand-in services change and read back; the game saves it as JSON.
using System.Collections.Generic; using Eremite.Characters.Villagers; using Eremite.Model.Orders; using UnityEngine;
namespace Eremite.Model.State {
public class GameState {
    public GameplayState gameplay=new GameplayState(); public EngineState engine=new EngineState();
    public HostilityState hostility=new HostilityState(); public TradeState trade=new TradeState();
    public ReputationRewardsState reputationRewards=new ReputationRewardsState(); public CornerstonesState cornerstones=new CornerstonesState();
    public Dictionary<string,int> goods=new Dictionary<string,int>(), perks=new Dictionary<string,int>();
    public ReactiveProperty<float> reputation=new ReactiveProperty<float>(), reputationPenalty=new ReactiveProperty<float>();
    public float reputationToWin, reputationPenaltyToLoose;
    public List<string> races=new List<string>(), unlockedBuildings=new List<string>();
    public Dictionary<string,float> resolve=new Dictionary<string,float>();
    public List<Villager> villagers=new List<Villager>();
    public bool newcomersWaiting;
    public List<OrderState> orders=new List<OrderState>();
    public List<GladeState> glades=new List<GladeState>();
}
public class GameplayState { public int year; public Season season; }
public class EngineState { public float time; }
public class HostilityState { public ReactiveProperty<int> points=new ReactiveProperty<int>(), level=new ReactiveProperty<int>(); public Dictionary<string,int> sources=new Dictionary<string,int>(); }
public class TraderVisitState { public string trader; public Good[] goods; public float travelProgress, arrivalTime; }
public class TradeState { public TraderVisitState visit; public List<TraderVisitState> extraVisits=new List<TraderVisitState>(); }
public class RewardPickState { public int rerolls; }
public class ReputationRewardsState { public RewardPickState currentPick; public int wildPicks; public Good rerollCost; }
public class CornerstonesState { public RewardPickState currentPick; public int rerollsLeft; public List<int> extraPicks=new List<int>(); }
public class GladeState { public bool wasDiscovered; public string dangerLevel; public Vector2Int center; }
public class LevelState { public int level; }
public class CapitalState { public List<string> unlockedUpgrades=new List<string>(); }
public class MetaState {
    public LevelState level=new LevelState(); public CapitalState capital=new CapitalState();
    public Dictionary<string,int> currencies=new Dictionary<string,int>(); public List<string> embarkBonuses=new List<string>();
}
}
