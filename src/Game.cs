/*
 * Exposes the game's services as static members by inheriting Serviceable. It adds guards that
 * decide when edits are allowed. State, Ready and MetaReady catch exceptions, so outside a loaded
 * game they give null or false instead of throwing.
 */
using System;
using Eremite;
using Eremite.Buildings;
using Eremite.Controller;
using Eremite.Model.State;
using Eremite.MapObjects;
using Eremite.Services;

namespace StormControl
{
    public sealed class Game : Serviceable
    {
        public static GameState State
        {
            get
            {
                // Any missing link in the chain, or any exception, gives null.
                try { return GameController.Instance?.GameServices?.StateService?.State; }
                catch { return null; }
            }
        }
        public static bool Ready
        {
            get
            {
                try
                {
                    // Requires an active game, a state, and loaded services.
                    return GameController.IsGameActive && State != null &&
                           GameController.Instance.GameServices.Loaded;
                }
                catch { return false; }
            }
        }
        public static IIronmanService Ironman => IronmanService;
        public static IOreService Ores => OreService;
        /// <summary>
        /// Session data comes from SaveContract for the current state, and is null when there is no
        /// state.
        /// </summary>
        public static SessionData Session => State != null ? SaveContract.For(State) : null;

        public static Eremite.Model.Settings Catalog => Settings;
        public static IStorageService Storage => StorageService;
        public static IReputationService Reputation => ReputationService;
        public static IResolveService Resolve => ResolveService;
        public static IHostilityService Hostility => HostilityService;
        public static IVillagersService Villagers => VillagersService;
        public static IRacesService Races => RacesService;
        public static INewcomersService Newcomers => NewcomersService;
        public static IGameContentService Content => GameContentService;
        public static IPerksService Perks => PerksService;
        public static IReputationRewardsService Blueprints => ReputationRewardsService;
        public static ICornerstonesService Cornerstones => CornerstonesService;
        public static IBuildingsService Buildings => BuildingsService;
        public static ITradeService Trade => TradeService;
        public static IRainpunkService Rain => RainpunkService;
        public static ICalendarService Calendar => CalendarService;
        public static IOrdersService Orders => OrdersService;
        public static IEffectsService Effects => EffectsService;
        public static ITimeScaleService Time => TimeScaleService;
        public static IInputService Input => InputService;
        public static IGameSaveService Save => GameSaveService;
        public static IMetaEconomyService MetaMoney => MetaEconomyService;
        public static IMetaStateService Meta => MetaStateService;
        public static IGladesService Glades => GladesService;
        public static IGameInputService Focus => GameInputService;
        public static bool MetaReady { get { try { return Meta.Loaded; } catch { return false; } } }
        /// <summary>
        /// The checks run in order and the first failure decides the message. Ready comes first, so
        /// the save, reputation and session checks only run with a loaded state.
        /// </summary>
        public static void Require()
        {
            if (!Ready) throw new InvalidOperationException("请进入聚落，等待加载或保存结束。");
            if (Save.IsSaving.Value) throw new InvalidOperationException("正在保存，请稍候。");
            if (Reputation.IsGameFinished()) throw new InvalidOperationException("聚落已经结算。");
            if (Session.Invalid) throw new InvalidOperationException("此存档的菜单数据不兼容，已停用修改，请先恢复菜单默认。");
            if (!Plugin.Live.SaveReady) throw new InvalidOperationException("存档扩展未就绪，修改功能已停用。");
        }
        /// <summary>
        /// Runs Require again before flagging the session as modified and notifying the plugin.
        /// Callers do their own checks first and call Mark right before changing anything.
        /// </summary>
        public static void Mark()
        {
            Require();
            Session.Modified = true;
            Plugin.Live.NoteModification();
        }
    }
}
