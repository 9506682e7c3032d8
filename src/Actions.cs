/*
 * Carries out the edits a control menu requests, either on the running settlement or on the
 * permanent profile, and builds readable labels for game models. Settlement edits share one
 * sequence: Game.Require checks that a settlement is loaded and editable, the arguments are
 * checked, a no-op returns early, and Game.Mark runs right before the change, so the session is
 * flagged as modified only when something really changes. Profile edits work outside a settlement
 * instead: they check Game.MetaReady, call Plugin.Live.MarkPermanent and then save the meta state.
 * Failures are reported by throwing with a message meant for the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Eremite;
using Eremite.Buildings;
using Eremite.Buildings.UI.Trade;
using Eremite.Controller;
using Eremite.Model;
using Eremite.Model.Configs;
using Eremite.Model.Effects;
using Eremite.Model.Orders;
using Eremite.Model.State;
using Eremite.Model.Trade;
using Eremite.Model.WorldMap;
using Eremite.MapObjects;
using Eremite.Services;
using Eremite.Tools.Runtime;
using Eremite.WorldMap;
using HarmonyLib;
using UnityEngine;

namespace StormControl
{
    public static class Actions
    {
        /// <summary>
        /// Tries the known model types first, then a DisplayName property, then a displayName field
        /// of type LocaText. If a lookup throws, it falls through to the Unity object name or
        /// ToString. Null gives a dash.
        /// </summary>
        public static string Label(object model)
        {
            if (model == null) return "—";
            try
            {
                if (model is EffectModel e) return Clean(e.DisplayName);
                if (model is GoodModel g) return Clean(g.displayName.Text);
                if (model is BuildingModel b) return Clean(b.displayName.Text);
                if (model is RaceModel r) return Clean(r.displayName.Text);
                if (model is MetaCurrencyModel currency) return Clean(currency.DisplayName);
                var property = model.GetType().GetProperty("DisplayName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null) return Clean(property.GetValue(model)?.ToString());
                var displayName = model.GetType().GetField("displayName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(model) as LocaText;
                if (displayName != null) return Clean(displayName.Text);
            }
            catch
            {
            }

            return model is UnityEngine.Object unityObject ? unityObject.name : model.ToString();
        }
        private static string Clean(string s)
        {
            // Removes anything between angle brackets, so "<b>Wood</b>" becomes "Wood". Null is
            // treated as an empty string.
            return Regex.Replace(s ?? "", @"<[^>]*>", "");
        }
        /// <summary>
        /// Mode 0 sets the stock to amount, mode 1 adds amount, and any other mode subtracts it.
        /// For example, with 30 in stock, amount 10 and mode 2, the target is 20 and the delta is
        /// -10, so 10 are removed.
        /// </summary>
        public static void Stock(GoodModel good, int amount, int mode)
        {
            Game.Require();
            if (!good) throw new ArgumentException("请选择物资。");
            int current = Game.Storage.GetAmount(good.Name);
            // The target is computed as a long so that adding to a large stock cannot wrap around
            // before the range check below.
            long target = mode == 0 ? amount : mode == 1 ? (long) current + amount : current - (long) amount;
            if (target < 0 || target > int.MaxValue) throw new ArgumentException("目标库存不能小于 0 或超过整数范围。");
            int delta = (int) target - current;
            if (delta == 0) return;
            Game.Mark();
            if (delta > 0) Game.Storage.Store(new Good(good.Name, delta), StorageOperationType.Manual);
            else Game.Storage.Remove(new Good(good.Name, -delta), StorageOperationType.Manual);
        }
        public static void SetNumber(string key, double value)
        {
            Game.Require();
            if (!Options.Valid(key, value)) throw new ArgumentException("数值不在此选项的有效范围内。");
            // The stored value, or the key's default when unset, is compared so that writing the
            // same value does not mark the session.
            if (Game.Session.Get(key, Default(key)) == value) return;
            Game.Mark();
            Game.Session.Values[key] = value;
        }
        public static double Default(string key)
        {
            // These three keys and every toggle default to 0, and all other keys default to 1.
            return key == "resolveBonus" || key == "resolveFloor" || key == "housing" || Options.Toggle(key) ? 0 : 1;
        }
        /// <summary>
        /// The target must lie in the range from 0 up to, but not including, the loss threshold.
        /// For example, if the current penalty is 2 and the target is 5, 3 is added. While
        /// lockImpatience is set, raising is refused but lowering is still allowed.
        /// </summary>
        public static void Impatience(float target)
        {
            Game.Require();
            if (target < 0 || target >= Game.Reputation.GetReputationPenaltyToLoose())
                throw new ArgumentException("不耐烦必须低于失败阈值。");
            float delta = target - Game.Reputation.ReputationPenalty.Value;
            if (delta == 0) return;
            if (delta > 0 && Game.Session.Flag("lockImpatience"))
                throw new InvalidOperationException("先关闭不耐烦增长锁定。");
            Game.Mark();
            Game.Reputation.AddReputationPenalty(delta, ReputationChangeSource.Config, false, "StormControl");
        }
        /// <summary>
        /// Applies the difference to the current reputation. Unlike Impatience, no range is checked
        /// here.
        /// </summary>
        public static void Reputation(float target)
        {
            Game.Require();
            float delta = target - Game.Reputation.Reputation.Value;
            if (delta == 0) return;
            Game.Mark();
            Game.Reputation.AddReputationPoints(delta, ReputationChangeSource.Config, "StormControl");
        }
        /// <summary>
        /// Total hostility is the points at the current level plus pointsToLeave for each level
        /// already passed. For example, at level 2 with costs 50 and 80 and 10 points, the total is
        /// 140, so a delta of -150 is rejected.
        /// </summary>
        public static void Hostility(int delta)
        {
            Game.Require();
            if (delta == 0) return;
            if (delta > 0 && Game.Session.Flag("lockHostility")) throw new InvalidOperationException("先关闭敌意增长锁定。");
            // The difficulty is read through reflection from the Difficulty property.
            HostilityDifficulty difficulty = (HostilityDifficulty)AccessTools.Property(Game.Hostility.GetType(), "Difficulty").GetValue(Game.Hostility);
            long current = Game.Hostility.Points.Value;
            for (int i = 0; i < Game.Hostility.Level.Value; i++) current += difficulty.levels[i].pointsToLeave;
            if (current + delta < 0 || current + delta > int.MaxValue) throw new ArgumentException("敌意总点数不能小于 0 或溢出。");
            Game.Mark();
            Game.Hostility.ChangePoints(delta);
        }
        public static void Spawn(RaceModel race, int count)
        {
            Game.Require();
            // The race must be accessible and already present in this settlement.
            if (race == null || !race.HasAccessTo() || !Game.Races.HasRace(race)) throw new InvalidOperationException("只能添加本聚落已初始化的种族。");
            if (count < 1 || count > 100) throw new ArgumentException("每批添加 1～100 人。");
            Game.Mark();
            // Spawns one villager per iteration, up to 100 per call.
            for (int i = 0; i < count; i++) Game.Villagers.SpawnNewVillager(race);
        }
        public static void Blueprint(BuildingModel model)
        {
            Game.Require();
            if (!model || !model.HasAccessTo()) throw new InvalidOperationException("此蓝图当前不可访问。");
            // A blueprint that is already unlocked returns without marking.
            if (Game.Content.IsUnlocked(model)) return;
            Game.Mark();
            Game.Content.Unlock(model);
        }
        /// <summary>
        /// Compares the exact runtime type name, so subclasses of these four types are not
        /// accepted.
        /// </summary>
        public static bool Removable(EffectModel model)
        {
            if (!model) return false;
            string name = model.GetType().Name;
            return name == nameof(GlobalResolveEffectEffectModel) || name == nameof(GlobalProductionRateEffectModel) ||
                   name == nameof(RaceResolveEffectEffectModel) || name == nameof(VillagersSpeedEffectModel);
        }
        /// <summary>
        /// Removal is limited to the Removable types and does nothing when the perk is not held.
        /// Adding requires a perk that can be drawn and is unlocked.
        /// </summary>
        public static void Effect(EffectModel model, bool remove)
        {
            Game.Require();
            if (!model || !model.HasAccessTo()) throw new InvalidOperationException("效果不可访问。");
            if (remove)
            {
                if (!Removable(model)) throw new InvalidOperationException("该效果的逆向处理尚未验证。");
                if (!Game.Perks.HasPerk(model)) return;
            }
            else if (!model.IsPerk || !model.CanBeDrawn() || !model.IsUnlocked()) throw new InvalidOperationException("当前条件、叠层或解锁要求不满足。");
            Game.Mark();
            if (remove) model.Remove(EffectContextType.Village, null, 0);
            else model.Apply(EffectContextType.Village, null, 0);
        }
        public static void Trader(TraderModel model)
        {
            Game.Require();
            if (!Game.Trade.HasAnyTradePost() || Game.Trade.IsTradingBlocked() || Game.Trade.AreTransactionsLocked())
                throw new InvalidOperationException("需要贸易站，且当前没有交易锁定。");
            if (Game.Trade.IsMainTraderInTheVillage()) throw new InvalidOperationException("当前商人尚未离开，请先让其离开。");
            Game.Mark();
            // Null asks for a random trader instead of a specific one.
            if (model == null) Game.Trade.ForceRandomTraderArrival();
            else Game.Trade.ForceTraderArrival(model);
        }
        /// <summary>
        /// Only unfinished constructions with every good delivered are finished, by setting their
        /// progress to 1. The return value is how many were finished.
        /// </summary>
        public static int CompleteConstruction()
        {
            Game.Require();
            var buildings = Game.Buildings.Constructions.Values.Where(b => b && !b.IsFinished() && b.AllGoodsDelivered()).ToArray();
            if (buildings.Length == 0) throw new InvalidOperationException("没有材料已送齐的施工；正在运输的材料会继续由工人送达。");
            Game.Mark();
            foreach (var building in buildings) building.BuildingState.buildingProgress = 1;
            return buildings.Length;
        }
        public static void FillWater(WaterModel water)
        {
            Game.Require();
            // The player gets capacity minus what is left, stored as the water's good. For
            // example, a capacity of 100 with 35 left stores 65.
            int capacity = Game.Rain.CountTanksCapacity(water);
            int current = Game.Rain.CountWaterLeft(water);
            if (capacity <= 0) throw new InvalidOperationException("还没有此类型的水箱容量。");
            if (current >= capacity) return;
            Game.Mark();
            Game.Storage.Store(new Good(water.good.Name, capacity - current), StorageOperationType.Manual);
        }
        public static int ClearBlight()
        {
            Game.Require();
            // Only buildings with at least one active or inactive cyst are counted, and that count
            // is returned.
            var blights = Game.Buildings.BuildingsBlights.Where(b => b.GetActiveCysts() + b.GetInactiveCysts() > 0).ToArray();
            if (blights.Length == 0) return 0;
            Game.Mark();
            foreach (var blight in blights) blight.ForceAllCystsRemoval();
            return blights.Length;
        }
        public static void ClearCorruption()
        {
            Game.Require();
            Game.Mark();
            // Marks the session even when every hearth is already at zero corruption.
            foreach (var hearth in Game.Buildings.Hearths.Values) hearth.state.corruption = 0;
        }
        public static void CompleteOrder(OrderState order)
        {
            Game.Require();
            // The order must be accepted, not completed, not failed, and linked to a model name.
            if (order == null || !order.started || order.completed || order.isFailed || string.IsNullOrEmpty(order.model))
                throw new InvalidOperationException("只能完成已接受、未结束的订单。");
            var model = Game.Catalog.GetOrder(order.model);
            Game.Mark();
            Game.Orders.CompleteOrder(order, model, true);
        }
        public static void FinishEvent(Relic relic)
        {
            Game.Require();
            // The investigation must already be started from the game's own event window. The
            // goods must be delivered and any attached order completed before progress is forced
            // to 1.
            if (!relic || !relic.IsInvestigationStarted() || relic.IsInvestigationFinished())
                throw new InvalidOperationException("先在原生事件界面选择方案并开始调查。");
            if (!relic.AllRelicGoodsDelivered()) throw new InvalidOperationException("请先将事件材料送齐。");
            if (relic.HasOrder() && !relic.IsOrderCompleted()) throw new InvalidOperationException("此事件还有未完成的订单条件。");
            Game.Mark();
            relic.state.workProgress = 1;
        }
        /// <summary>
        /// Does not call Game.Require, so it works from menus without a settlement. Each change is
        /// written to the profile at once through SaveState.
        /// </summary>
        public static void MetaCurrency(MetaCurrencyModel currency, int amount, bool remove)
        {
            if (!Game.MetaReady || currency == null) throw new InvalidOperationException("永久档案尚未载入。");
            int current = Game.MetaMoney.GetAmount(currency);
            // Because && binds tighter than ||, this rejects a negative amount, a removal larger
            // than the balance, or an addition that would pass int.MaxValue.
            if (amount < 0 || remove && amount > current || !remove && (long) current + amount > int.MaxValue)
                throw new ArgumentException("数量无效、余额不足或超过整数范围。");
            if (amount == 0) return;
            Plugin.Live.MarkPermanent();
            var money = new MetaCurrency(currency.Name, amount);
            if (remove) Game.MetaMoney.Remove(money); else Game.MetaMoney.Add(money);
            Game.Meta.SaveState();
        }
    }

    /// <summary>
    /// Rarer edits that rely more on reflection, plus the profile level and capital upgrades.
    /// </summary>
    public static class Advanced
    {
        public static void RerollBlueprint()
        {
            Game.Require();
            // Reroll needs a pending blueprint pick and enough stock to pay for it.
            if (Game.State.reputationRewards.currentPick == null)
                throw new InvalidOperationException("当前没有待选蓝图，请先增加一次选择并打开原生蓝图窗口。");
            if (!Game.Blueprints.CanAffordReroll()) throw new InvalidOperationException("库存不足以支付重抽费用。");
            Game.Mark();
            Game.Blueprints.Reroll();
        }
        public static void ExtraCornerstone()
        {
            // There is no separate Require call, because Mark runs Require itself first. The year
            // passed is at least 1.
            Game.Mark();
            Game.Cornerstones.GrantExtraPick(Math.Max(1, Game.State.gameplay.year), null);
        }
        public static void RerollCornerstone()
        {
            Game.Require();
            if (Game.Cornerstones.GetCurrentPick() == null || Game.Cornerstones.GetRerollsLeft() <= 0)
                throw new InvalidOperationException("没有待选基石或剩余重抽次数。");
            Game.Mark();
            Game.Cornerstones.Reroll();
        }
        public static void Reveal(GladeState glade)
        {
            Game.Require();
            if (glade == null || glade.wasDiscovered || !Game.Glades.Glades.Contains(glade))
                throw new InvalidOperationException("林地已揭示或已失效。");
            // RevealGlade is looked up by reflection, and a missing method is reported instead of
            // invoked.
            var reveal = AccessTools.Method(Game.Glades.GetType(), "RevealGlade", new[] { typeof(GladeState) });
            if (reveal == null) throw new InvalidOperationException("当前游戏没有兼容的林地揭示接口。");
            Game.Mark();
            reveal.Invoke(Game.Glades, new object[] { glade });
        }
        /// <summary>
        /// Raises each charge to the model's value and never lowers one that is already higher. It
        /// loops only to the shorter of the state and model arrays, so a length mismatch cannot
        /// overrun either one.
        /// </summary>
        public static void RefillOre()
        {
            Game.Require();
            var ores = Game.Ores.Ore.Values.Where(o => o != null).ToArray();
            if (ores.Length == 0) throw new InvalidOperationException("地图没有现存矿脉。");
            Game.Mark();
            foreach (var ore in ores)
            {
                for (int i = 0; i < Math.Min(ore.State.mainCharges.Length, ore.Model.mainCharges.Length); i++)
                    ore.State.mainCharges[i] = Math.Max(ore.State.mainCharges[i], ore.Model.mainCharges[i]);
                for (int i = 0; i < Math.Min(ore.State.extraCharges.Length, ore.Model.extraChargesLevels.Length); i++)
                    ore.State.extraCharges[i] = Math.Max(ore.State.extraCharges[i], ore.Model.extraChargesLevels[i]);
            }
        }
        /// <summary>
        /// Raises every good of the current visit to at least amount. When the trader window is
        /// open, it also rebuilds that window's offer so the change shows at once.
        /// </summary>
        public static void Restock(int amount)
        {
            Game.Require();
            if (amount < 0) throw new ArgumentException("数量不能小于 0。");
            var panel = OpenTraderPanel();
            var visit = RestockVisit();
            if (visit?.goods == null || visit.goods.Length == 0)
                throw new InvalidOperationException("当前没有可补货的商人，请先等待商人到访。");
            TradingGoodsPanel goods = null;
            if (Game.Trade.AreTransactionsLocked())
            {
                object transaction = AccessTools.Field(Game.Trade.GetType(), "transactionsLock")?.GetValue(Game.Trade);
                var locks = transaction == null ? null : AccessTools.Field(transaction.GetType(), "locks")?.GetValue(transaction) as System.Collections.IEnumerable;
                // Accept the lock only when this exact panel owns it.
                bool owned = locks != null && panel && locks.Cast<object>().All(x => x == panel);
                // Without an open panel, any lock is treated as foreign.
                if (!panel || !owned) throw new InvalidOperationException("交易被其他操作锁定，请结束该操作后补货。");
            }
            if (panel)
            {
                goods = AccessTools.Field(typeof(TraderPanel), "traderPanel")?.GetValue(panel) as TradingGoodsPanel;
                if (!goods || goods.Offer == null) throw new InvalidOperationException("交易窗口尚未准备好，请稍候。");
            }

            Game.Mark();
            // For example, with amount 20, goods at 5 and 40 become 20 and 40.
            for (int i = 0; i < visit.goods.Length; i++) visit.goods[i].amount = Math.Max(visit.goods[i].amount, amount);
            if (goods)
            {
                foreach (var good in visit.goods)
                {
                    if (goods.Offer.goods.TryGetValue(good.name, out var traded))
                        traded.storageAmount = Math.Max(0, good.amount - traded.offeredAmount);
                    else goods.Offer.goods[good.name] = new TradingGood(good);
                }
                goods.HideSlider();
                goods.Refresh();
                // The offer is updated through reflection after the goods panel refreshes.
                AccessTools.Method(typeof(TraderPanel), "UpdateOffer").Invoke(panel, null);
            }
        }
        /// <summary>
        /// Returns the panel only while its main parent object is active in the hierarchy, so a
        /// panel that exists but is hidden counts as closed.
        /// </summary>
        private static TraderPanel OpenTraderPanel()
        {
            var panel = TraderPanel.Instance;
            if (!panel) return null;
            var parent = AccessTools.Method(typeof(TraderPanel), "GetMainParent")?.Invoke(panel, null) as GameObject;
            if (!parent || !parent.activeInHierarchy) return null;
            return panel;
        }

        /// <summary>
        /// Prefers the visit shown in the open panel when it is the main or an extra visit and has
        /// arrived, meaning travelProgress is 1 or more. Otherwise it uses the main visit, but only
        /// while the main trader is in the village.
        /// </summary>
        private static TraderVisitState RestockVisit()
        {
            var panel = OpenTraderPanel();
            if (panel)
            {
                var visit = AccessTools.Field(typeof(TraderPanel), "visit")?.GetValue(panel) as TraderVisitState;
                if (visit != null && (visit == Game.State.trade.visit || Game.State.trade.extraVisits.Contains(visit)) && visit.travelProgress >= 1)
                    return visit;
            }
            if (!Game.Trade.IsMainTraderInTheVillage()) return null;
            return Game.Trade.GetCurrentMainVisit();
        }

        public static int TraderMinimum()
        {
            var visit = RestockVisit();
            // Returns the smallest good amount, or 0 when there is no visit or it has no goods.
            return visit?.goods is { Length: > 0 } ? visit.goods.Min(g => g.amount) : 0;
        }
        public static void Level(int level)
        {
            if (!Game.MetaReady || Game.Ready) throw new InvalidOperationException("请回主菜单或世界地图后修改永久等级。");
            // The level may only stay or rise, and must be a valid index into the configured
            // levels.
            if (level < Game.Meta.Level.level || level >= Game.Ironman.MetaConfig.levels.Length)
                throw new ArgumentException("仅支持提升到游戏现有等级，不能通过降级重复领取奖励。");
            if (level == Game.Meta.Level.level) return;
            Plugin.Live.MarkPermanent();
            MetaRuntimeTools.SetLevel(level);
            Game.Meta.SaveState();
        }
        public static void Upgrade(CapitalUpgradeModel model)
        {
            if (!Game.MetaReady || Game.Ready) throw new InvalidOperationException("请回主菜单或世界地图后解锁城堡升级。");
            if (model == null || !model.HasAccessTo() || model.requiredLevel > Game.Meta.Level.level)
                throw new InvalidOperationException("升级不可用或永久等级不足。");
            if (Game.Meta.Capital.unlockedUpgrades.Contains(model.Name)) return;
            var structure = Game.Catalog.capitalStructures.FirstOrDefault(s => s.upgrades.Contains(model));
            // Every upgrade listed before this one in its structure must already be unlocked.
            if (structure == null || structure.upgrades.TakeWhile(u => u != model).Any(u => !Game.Meta.Capital.unlockedUpgrades.Contains(u.Name)))
                throw new InvalidOperationException("请先解锁同一分支的前置升级。");
            var unlock = AccessTools.Method(typeof(MetaRuntimeTools), "Unlock", new[] { typeof(CapitalUpgradeModel) });
            if (unlock == null) throw new InvalidOperationException("城堡升级接口不可用。");
            Plugin.Live.MarkPermanent();
            unlock.Invoke(null, new object[] { model });
            // Embark bonuses are rebuilt after the unlock so they reflect it before the state is
            // saved.
            Game.Meta.RebuildEmbarkBonuses();
            Game.Meta.SaveState();
        }
    }
}
