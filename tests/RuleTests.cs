/*
 * Tests for the plugin's rules, most of them without the menu: option ranges, number parsing and
 * overflow-safe scaling, session validation, labels, and which effects may be removed. They also
 * cover resident spawning limits, the effect hooks that read session values, time-scale stepping,
 * meta level changes and the three signals that block scores. Tests that need game state build a
 * Host and read or change Game.Session.Values directly.
 */
using System; using Eremite.Model; using Eremite.Model.Effects; using Eremite.Model.Trade; using Example; using StormControl;
using Xunit; using static Tests.Play;
namespace Tests {
public class RuleTests {
    class SubtypeOfARemovableKind : GlobalResolveEffectEffectModel {}
    /// <summary>
    /// Toggles accept only 0 or 1. Ranged options accept their bounds, such as housing 1000 and
    /// resolveFloor -1000, and productionAmount may be 0. Fractions for integer options, 0 for
    /// eventSpeed, buyPrice and waterCapacity, NaN and unknown keys are all rejected.
    /// </summary>
    [Fact] public void OptionsAcceptOnlyTheirRangesAndTogglesOnlyZeroOrOne() {
        Assert.True(Options.Valid("noFood",1)&&Options.Valid("lockResolve",0)&&Options.Valid("stayTrader",1)&&Options.Valid("instantBuild",0));
        Assert.False(Options.Valid("noFood",0.5)||Options.Valid("instantBuild",2));
        Assert.True(Options.Valid("housing",1000)&&Options.Valid("productionAmount",0)&&Options.Valid("resolveFloor",-1000));
        Assert.False(Options.Valid("housing",2.5)||Options.Valid("housing",1001)||Options.Valid("eventSpeed",0)||Options.Valid("waterCapacity",0.5));
        Assert.False(Options.Valid("buyPrice",0)||Options.Valid("constructionCost",1001)||Options.Valid("carry",double.NaN)||Options.Valid("unknown",1));
    }
    [Fact] public void NumbersParseWithinTheirRangeAndScaleWithinBounds() {
        // Surrounding spaces are trimmed before parsing.
        Assert.Equal(2.5,Numbers.Parse(" 2.5 ",0,3));
        Assert.Equal("请输入 1～100 范围内的整数。",Assert.Throws<ArgumentException>(() => Numbers.Parse("2.5",1,100,true)).Message);
        foreach(var text in new[]{"101","NaN","abc",""}) Assert.Throws<ArgumentException>(() => Numbers.Parse(text,1,100));
        // Here 3 × 1.5 = 4.5 comes out as 4. int.MaxValue × 2 saturates at int.MaxValue instead of
        // wrapping, and a negative factor gives 0.
        Assert.Equal((4,int.MaxValue,0),(Numbers.ScaleInt(3,1.5),Numbers.ScaleInt(int.MaxValue,2),Numbers.ScaleInt(5,-1)));
        // Scaling past the float range gives float.MaxValue, not infinity.
        Assert.Equal(float.MaxValue,Numbers.ScaleFloat(float.MaxValue,10));
    }
    [Fact] public void SessionValidationClearsEveryPartOnAnyBrokenRule() {
        // A single negative minimum stock breaks the session. Validation then clears every part,
        // including the valid carry value and the favorites, and marks the session both invalid
        // and modified.
        var broken=new SessionData{Values={["carry"]=2},MinimumStock={["Wood"]=-1},Favorites={"Wood"}}; broken.Validate();
        Assert.True(broken.Invalid&&broken.Modified); Assert.Empty(broken.Values); Assert.Empty(broken.Favorites);
        var wrongSchema=new SessionData{Schema=2}; wrongSchema.Validate(); Assert.True(wrongSchema.Invalid);
        // A fresh session with default values is neither invalid nor modified. A session holding
        // valid changed values is kept but counts as modified.
        var fresh=new SessionData(); fresh.Validate(); Assert.False(fresh.Invalid||fresh.Modified);
        var kept=new SessionData{Values={["carry"]=2},MinimumStock={["Wood"]=5}}; kept.Validate();
        Assert.False(kept.Invalid); Assert.True(kept.Modified);
        kept.Reset(); Assert.Empty(kept.Values); Assert.Empty(kept.MinimumStock);
    }
    [Fact] public void LabelsStripMarkupAndFallBackToTheObjectName() {
        // Markup tags are stripped from the display name. A model with no display name falls back
        // to its object name, and null gives a dash.
        Assert.Equal("木材",Actions.Label(new GoodModel{name="Wood",displayName=new LocaText{Text="<b>木材</b>"}}));
        Assert.Equal("Merchant",Actions.Label(new TraderModel{name="Merchant"}));
        Assert.Equal("—",Actions.Label(null));
    }
    [Fact] public void OnlyTheFourEffectKindsAreRemovableAndOnlyUnlockedPerksAdded() {
        Assert.All(new EffectModel[]{new GlobalResolveEffectEffectModel(),new GlobalProductionRateEffectModel(),new RaceResolveEffectEffectModel(),new VillagersSpeedEffectModel()},e => Assert.True(Actions.Removable(e)));
        // Removability matches the exact type, so a subclass of a removable kind is refused.
        Assert.False(Actions.Removable(new EffectModel())||Actions.Removable(new SubtypeOfARemovableKind())||Actions.Removable(null));
        using var host=new Host(); var effects=Game.Catalog.effects;
        // Removing effects[1] throws because its reversal is unverified. Once it is locked, adding
        // it throws the condition message instead.
        Assert.Equal("该效果的逆向处理尚未验证。",Assert.Throws<InvalidOperationException>(() => Actions.Effect(effects[1],true)).Message);
        effects[1].locked=true;
        Assert.StartsWith("当前条件",Assert.Throws<InvalidOperationException>(() => Actions.Effect(effects[1],false)).Message);
        // Two removals in a row leave Comfort's stacks at 0.
        Actions.Effect(effects[0],true); Actions.Effect(effects[0],true);
        Assert.Equal(0,Services.PerksService.GetStacks("Comfort"));
    }
    [Fact] public void ResidentsAreAddedOnlyToPresentRacesInBatchesOfOneToAHundred() {
        using var host=new Host(); var races=Game.Catalog.Races;
        // races[2] is not present in the settlement, so spawning it throws. Counts of 0 and 101
        // fall outside the batch of 1 to 100.
        Assert.Throws<InvalidOperationException>(() => Actions.Spawn(races[2],1));
        Assert.Throws<ArgumentException>(() => Actions.Spawn(races[0],0)); Assert.Throws<ArgumentException>(() => Actions.Spawn(races[0],101));
        // None of the failed calls added anyone, so Human stays at its starting 2.
        Assert.Equal(2,Services.VillagersService.GetRaceAmount("Human"));
    }
    [Fact] public void HooksKeepCarryAboveZeroHousingWithinIntAndIgnoreAnInvalidSession() {
        using var host=new Host(); var effects=Services.EffectsService; var values=Game.Session.Values;
        values["carry"]=0.4; values["housing"]=1000; effects.houseCapacity=int.MaxValue-10;
        // A carry of 0.4 still gives a capacity of 1, and housing on top of int.MaxValue-10
        // saturates at int.MaxValue.
        Assert.Equal((1,int.MaxValue),(effects.GetActorCapacity(),effects.GetHouseCapacity()));
        // With the session invalid, the hooks return the game's own value unchanged.
        Game.Session.Invalid=true;
        Assert.Equal(int.MaxValue-10,effects.GetHouseCapacity());
    }
    [Fact] public void EachRateHookReadsItsOwnSetting() {
        using var host=new Host(); var effects=Services.EffectsService; var values=Game.Session.Values;
        var keys=new[]{"productionSpeed","constructionSpeed","constructionCost","moveSpeed","routeSpeed","traderInterval","newcomersInterval","sacrificeConsumption"};
        // Each key gets i+2, so all eight expected values differ (2 to 9), and a hook reading
        // another key's setting shows up as a wrong number.
        for(int i=0;i<keys.Length;i++) values[keys[i]]=i+2;
        Assert.Equal(new float[]{2,3,4,5,6,7,8,9},new[]{effects.GetProductionRate(),effects.GetConstructionRate(),effects.GetConstructionCostRate(),effects.GetActorSpeed(),
            effects.GetTradeRoutesSpeed(),effects.GetTraderIntervalRate(),effects.GetNewcomersIntervalRate(),effects.GetHearthSacraficeRate()});
        values["fuelConsumption"]=2; values["eventSpeed"]=100000;
        // With fuelConsumption 2, burning time is 30. With eventSpeed 100000, relic work time is
        // 0.01.
        Assert.Equal((30f,0.01f),(effects.GetBurningTime(),effects.GetRelicWorkingTime()));
    }
    [Fact] public void SpeedStepsFromAnUnlistedSpeedToTheNearestListedOne() {
        using var host=new Host(); var time=Services.TimeScaleService;
        // From the unlisted speed 1.5, SpeedUp goes to the next listed speed, 2, and SlowDown to
        // 1. At 5, SpeedUp leaves the speed unchanged.
        time.Change(1.5f); time.SpeedUp(); Assert.Equal(2,time.Scale.Value);
        time.Change(1.5f); time.SlowDown(); Assert.Equal(1,time.Scale.Value);
        time.Change(5); time.SpeedUp(); Assert.Equal(5,time.Scale.Value);
    }
    [Fact] public void MetaLevelIsOnlyRaisedAndOnlyOutsideASettlement() {
        using var host=new Host(); var meta=Eremite.Controller.MainController.Instance.MetaStateService;
        // Inside a settlement the level change throws. After leaving, 0 and 4 are out of range and
        // 3 is applied.
        Assert.Throws<InvalidOperationException>(() => Advanced.Level(2));
        host.Do("leave");
        Assert.Throws<ArgumentException>(() => Advanced.Level(0)); Assert.Throws<ArgumentException>(() => Advanced.Level(4));
        Advanced.Level(3); Assert.Equal(3,meta.Level.level);
    }
    [Fact] public void ScoresAreBlockedByEachOfThreeSignals() {
        using var host=new Host(); var permanent=host.Plugin.Config.Bind("Progress","PermanentModified",false,"");
        Assert.False(host.Plugin.BlockScores);
        // The first signal is the permanent PermanentModified flag in the config.
        permanent.Value=true; Assert.True(host.Plugin.BlockScores); permanent.Value=false;
        Game.Session.Modified=true; Assert.True(host.Plugin.BlockScores);
        // The third signal: the save is made while the session is modified and then reloaded, so
        // clearing Modified afterwards still leaves scores blocked.
        Services.GameSaveService.ForceSaveState(Game.State); host.Do("leave","enter"); Game.Session.Modified=false;
        Assert.True(host.Plugin.BlockScores);
    }
}
}
