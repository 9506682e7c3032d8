/*
 * Adds an in-game IMGUI cheat menu as a BepInEx plugin: a hotkey toggles a scaled, draggable
 * window whose tabs read and change settlement, trade, weather, event and permanent-profile state
 * through the Game, Actions, Advanced and Patches helpers. Button clicks never act during drawing;
 * they go through Queue, optionally behind a confirmation panel, and Update runs the single
 * pending action on the next frame and reports the outcome in the status line. While open, the
 * menu holds input and cancel locks and, if configured, a time lock so the settlement pauses;
 * these are released on close, on a game-state change or on failure. A once-per-second Maintain
 * pass applies persistent options such as minimum stock, trader stay and instant build. Wrapped
 * text is cached per draw-call index, so labels must be drawn in the same order every pass.
 */
using BepInEx;
using BepInEx.Configuration;
using Eremite;
using Eremite.Buildings;
using Eremite.Model;
using Eremite.Model.Orders;
using Eremite.Model.State;
using Eremite.Model.Trade;
using Eremite.Services;
using Eremite.WorldMap;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace StormControl
{
    [BepInPlugin("cc.torvotix.stormcontrol", "StormControl", "0.1.6")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Tab titles; DrawPage relies on their order, with index 9 the permanent-profile page,
        /// index 10 settings, and indexes 0–8 the settlement pages.
        /// </summary>
        private readonly string[] tabs = { "常用", "资源", "居民", "聚落", "蓝图 / 基石", "建造 / 生产", "商人 / 贸易", "雨水 / 疫腐", "时间 / 事件", "永久进度", "设置" };
        /// <summary>
        /// Window rect in scaled GUI units; OnGUI resizes and clamps it every frame, so only its
        /// position survives dragging.
        /// </summary>
        private Rect window = new Rect(35, 45, 800, 640);
        private Vector2 scroll, statusScroll;
        /// <summary>
        /// amount is one shared input used by the resource detail and the permanent-currency pages,
        /// so a value typed on one page carries over to the other.
        /// </summary>
        private string search = "", amount = "100", raceCount = "1", message = "F8 打开 / 收起。应用后保留当前页面。";
        /// <summary>
        /// page is the zero-based list page for ListModels, catalogMode picks blueprints (0) or
        /// perks (1) on the effects tab, and tradePage picks the trade sub-tab.
        /// </summary>
        private int tab, page, catalogMode, tradePage;
        /// <summary>
        /// Current list selection; pages test it with type patterns and ListModels compares it by
        /// reference, so it is cleared whenever the tab, catalog mode or game state changes.
        /// </summary>
        private object selected;
        private bool onlyOwned, onlyFavorites;
        /// <summary>
        /// Text-field contents keyed by setting key; a value stays as typed until Apply, Read or a
        /// session reset clears it.
        /// </summary>
        private readonly Dictionary<string, string> inputs = new Dictionary<string, string>();
        /// <summary>
        /// Favourite good names, loaded from and saved back to favoriteConfig as a '|'-joined
        /// string.
        /// </summary>
        private readonly HashSet<string> favorites = new HashSet<string>();
        /// <summary>
        /// Static handle to the running plugin, so code outside this class can call Warn,
        /// NoteModification or MarkPermanent.
        /// </summary>
        public static Plugin Live;
        /// <summary>
        /// True only when the save-related patch reported success in Awake; DrawPage disables
        /// settlement controls otherwise.
        /// </summary>
        public bool SaveReady;
        /// <summary>
        /// Sticky flag: set once any session or save contract reports a modification and never
        /// cleared, so BlockScores stays true for the rest of the run.
        /// </summary>
        private bool seenModified;

        private bool open;
        private Font font;
        private Texture2D background;
        private GUIStyle label, button, field, heading;
        /// <summary>
        /// drainingInput keeps CapturesInput true after the menu closes until every key and mouse
        /// button is released and two more frames pass; releaseAfterFrame holds that frame number.
        /// </summary>
        private bool drainingInput;
        private int releaseAfterFrame;
        /// <summary>
        /// Running index of WrappedLabel calls within one GUI pass; it keys textLayouts and is
        /// reset to 0 at the start of DrawWindow.
        /// </summary>
        private int textIndex;
        private readonly Dictionary<int, TextLayout> textLayouts = new Dictionary<int, TextLayout>();
        /// <summary>
        /// Every texture made by Solid or Outlined, so DisposeTheme can destroy them together.
        /// </summary>
        private readonly List<Texture2D> themeTextures = new List<Texture2D>();
        private GUIStyle windowStyle, selectedButton, navButton, muted, section, rowStyle,
            listButton, listSelected, toggleOn, toggleOff, stepButton;
        private bool showDiagnostics;
        private Texture2D shade;
        private Vector2 navScroll;
        private bool layoutInitialized;
        private Harmony harmony;
        private ConfigEntry<Key> hotkey;
        private ConfigEntry<float> uiScale;
        private ConfigEntry<bool> pauseMenu, permanentChanged;
        private ConfigEntry<string> favoriteConfig;
        /// <summary>
        /// Services currently holding this plugin's locks; non-null means a lock is held and must
        /// be released through ReleaseLocks.
        /// </summary>
        private ITimeScaleService lockedTime;
        private IInputService lockedInput;
        /// <summary>
        /// resumeTime records whether time was running before the pause lock, and menuResumeScale
        /// the speed at that moment, so the speed field can show the value the game resumes at.
        /// </summary>
        private bool resumeTime;
        private float menuResumeScale;
        /// <summary>
        /// Last seen Game.State instance; a different reference signals a new load or a return to
        /// menus.
        /// </summary>
        private GameState lastState;
        /// <summary>
        /// Unscaled time of the next Maintain pass, so it keeps running while the settlement is
        /// paused.
        /// </summary>
        private float nextRefresh;
        /// <summary>
        /// At most one deferred action and its display name; Update runs it outside the GUI pass.
        /// </summary>
        private Action pending;
        private string pendingName;
        /// <summary>
        /// When confirmAction is non-null, DrawWindow shows confirmText with confirm and cancel
        /// buttons in place of the page body.
        /// </summary>
        private string confirmText;
        private Action confirmAction;

        /// <summary>
        /// Saves the global GUI matrix, colour, depth, enabled flag and text cursor/selection
        /// colours, overrides them for the menu, and restores all of them in the finally block so
        /// other IMGUI code is unaffected even if drawing throws.
        /// </summary>
        private void OnGUI()
        {
            if (!open) return;
            EnsureTheme();
            Matrix4x4 matrix = GUI.matrix;
            Color color = GUI.color;
            int depth = GUI.depth;
            bool enabled = GUI.enabled;
            Color cursor = GUI.skin.settings.cursorColor, selectionColor = GUI.skin.settings.selectionColor;
            GUI.skin.settings.cursorColor = new Color(0.95f, 0.86f, 0.62f, 1);
            GUI.skin.settings.selectionColor = new Color(0.45f, 0.50f, 0.30f, 0.85f);
            GUI.color = Color.white;
            GUI.depth = -10000;
            GUI.enabled = true;
            // Everything below works in scaled units: with factor 1.5 on a 1920×1080 screen the
            // logical screen is 1280×720, so the window becomes min(1240, 1248) by min(920, 688),
            // leaving a 16-unit gap on each side.
            float factor = EffectiveScale();
            GUI.matrix = Matrix4x4.Scale(new Vector3(factor, factor, 1));
            window.width = Mathf.Min(1240, Screen.width / factor - 32);
            window.height = Mathf.Min(920, Screen.height / factor - 32);
            // The window is centred once on first display; after that the user's dragged position
            // is kept, only clamped back onto the screen.
            if (!layoutInitialized)
            {
                window.position = new Vector2((Screen.width / factor - window.width) / 2, (Screen.height / factor - window.height) / 2);
                layoutInitialized = true;
            }
            window.x = Mathf.Clamp(window.x, 0, Screen.width / factor - window.width);
            window.y = Mathf.Clamp(window.y, 0, Screen.height / factor - window.height);
            try
            {
                // Full-screen translucent shade behind the window, then the opaque background
                // drawn under the window's own style.
                GUI.DrawTexture(new Rect(0, 0, Screen.width / factor, Screen.height / factor), shade);
                GUI.DrawTexture(window, background);
                window = GUI.Window(913765, window, DrawWindow, "", windowStyle);
                // Mouse, scroll and key events left after the window has handled them are consumed
                // so IMGUI code drawn later in the frame does not also react to them.
                Event current = Event.current;
                if (current.isMouse || current.type == EventType.ScrollWheel || current.type == EventType.KeyDown ||
                    current.type == EventType.KeyUp)
                    current.Use();
            }
            finally { GUI.matrix = matrix; GUI.color = color; GUI.depth = depth; GUI.enabled = enabled; GUI.skin.settings.cursorColor = cursor; GUI.skin.settings.selectionColor = selectionColor; }
        }

        /// <summary>
        /// Window body: header, optional save warning, navigation column, page area (or the
        /// confirmation panel), and a scrolling status line at the bottom.
        /// </summary>
        private void DrawWindow(int id)
        {
            // Restarting the WrappedLabel counter here lines up each label with its cache entry
            // from the previous pass; drawing labels in a different order only costs a re-wrap,
            // not wrong text.
            textIndex = 0;
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            WrappedLabel("风暴之城", heading);
            WrappedLabel("STORM CONTROL  /  0.1.6", muted);
            GUILayout.EndVertical(); GUILayout.FlexibleSpace();
            if (B("Selrelia · torvotix.cc", 205)) Application.OpenURL("https://torvotix.cc/projects/storm-control/");
            if (B("关闭", 84)) SetOpen(false);
            GUILayout.EndHorizontal(); GUILayout.Space(8);
            WrappedLabel(Game.Ready ? $"第 {Game.State.gameplay.year} 年   /   {(Game.Session.Modified ? "已修改" : "未修改")}   /   随聚落存档保存" : "主菜单 / 世界地图   ·   聚落功能在进入游戏后可用", muted);
            GUILayout.Space(12);
            if (!SaveReady) L("存档接口未就绪，已停用聚落修改。详见设置页。");
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.Width(180));
            navScroll = GUILayout.BeginScrollView(navScroll, GUILayout.Height(window.height - 290));
            // Switching tabs clears scroll, page, selection, search and any pending confirmation,
            // so a selection from one tab is never acted on by another tab's buttons.
            for (int i = 0; i < tabs.Length; i++)
                if (GUILayout.Button(tabs[i], tab == i ? selectedButton : navButton, GUILayout.MinHeight(50)))
                    { tab = i; scroll = Vector2.zero; page = 0; selected = null; search = ""; confirmAction = null; }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.Space(28);
            GUILayout.BeginVertical();
            WrappedLabel(tabs[tab], heading);
            GUILayout.Space(8);
            scroll = GUILayout.BeginScrollView(scroll, GUILayout.Height(window.height - 350));
            // Confirmation panel: the stored closure is cleared before it runs, so the panel
            // closes even if the closure throws; the closure itself only queues the action, which
            // runs in Update.
            if (confirmAction != null)
            {
                L(confirmText);
                GUILayout.BeginHorizontal();
                if (B("确认执行"))
                {
                    Action action = confirmAction;
                    confirmAction = null;
                    action();
                }
                if (B("取消")) confirmAction = null;
                GUILayout.EndHorizontal();
            }
            else
                try { DrawPage(); }
                catch (Exception ex) { L("此页面暂不可用：" + (ex.InnerException ?? ex).Message); }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.Space(12);
            statusScroll = GUILayout.BeginScrollView(statusScroll, GUILayout.Height(72));
            WrappedLabel(message, muted);
            GUILayout.EndScrollView();
            // Only the top 60-unit strip, minus its right 330 units where the header buttons sit,
            // acts as the drag handle.
            GUI.DragWindow(new Rect(0, 0, window.width - 330, 60));
        }
        /// <summary>
        /// The profile and settings tabs are dispatched before the Game.Ready check so they work
        /// from the main menu or world map; every other tab needs a loaded settlement.
        /// </summary>
        private void DrawPage()
        {
            if (tab == 10) { SettingsPage(); return; }
            if (tab == 9) { MetaPage(); return; }
            if (!Game.Ready) { L("请进入聚落并等待加载完成。设置页可调整菜单缩放与暂停。"); return; }
            bool old = GUI.enabled;
            // Settlement controls are drawn but disabled while saves are not patched, the game is
            // finished, a save is in progress or the session is invalid; the previous enabled
            // state is restored afterwards so nesting in Setting and Flag keeps working.
            GUI.enabled = SaveReady && !Game.Reputation.IsGameFinished() && !Game.Save.IsSaving.Value && !Game.Session.Invalid;
            switch (tab)
            {
                case 0: HomePage(); break;
                case 1: ResourcePage(); break;
                case 2: ResidentsPage(); break;
                case 3: SettlementPage(); break;
                case 4: EffectsPage(); break;
                case 5: ProductionPage(); break;
                case 6: TradePage(); break;
                case 7: WaterPage(); break;
                default: EventsPage(); break;
            }
            GUI.enabled = old;
        }
        /// <summary>
        /// Button helper: widths of 52 or less use the narrow-padding step style; with no width,
        /// the text's measured width plus 6 is clamped between 88 and window.width − 290, and the
        /// height grows with wrapped lines (32 per line plus padding, at least 50).
        /// </summary>
        private bool B(string text, float width = 0)
        {
            var style = width > 0 && width <= 52 ? stepButton : button;
            width = width > 0 ? width : Mathf.Min(window.width - 290, Mathf.Max(88, style.CalcSize(new GUIContent(text)).x + 6));
            return GUILayout.Button(text, style, GUILayout.Width(width),
                GUILayout.MinHeight(Mathf.Max(50, WrapText(text, style, width).Length * 32 + style.padding.vertical)));
        }
        private void L(string text)
        {
            WrappedLabel(text, label);
        }
        private void H(string text)
        {
            WrappedLabel(text, section);
        }
        /// <summary>
        /// Labelled button that hands its action to Queue, with an optional confirmation text.
        /// </summary>
        private void Do(string name, Action action, string confirm = null)
        {
            if (B(name)) Queue(name, action, confirm);
        }
        /// <summary>
        /// The control name makes each text field addressable by focus, keyed by its setting key.
        /// </summary>
        private string MenuField(string key, string value, params GUILayoutOption[] options)
        {
            GUI.SetNextControlName("StormControl." + key);
            return GUILayout.TextField(value, field, options);
        }
        /// <summary>
        /// The initial value is stored only on the first call for a key, so later frames show the
        /// user's edits rather than the live game value.
        /// </summary>
        private string Text(string key, string initial)
        {
            if (!inputs.ContainsKey(key)) inputs[key] = initial;
            inputs[key] = MenuField(key, inputs[key], GUILayout.Width(120));
            return inputs[key];
        }
        /// <summary>
        /// Numeric row: shows the live value, an editable field, step buttons, Apply and Read. The
        /// title sits beside the controls only when the window is at least 1200 wide and the title
        /// measures less than window.width − 810.
        /// </summary>
        private void Number(string title, string key, double current, Action<double> apply,
            double min = 0, double max = float.MaxValue, bool integer = false, double step = 1)
        {
            GUILayout.BeginVertical(rowStyle);
            bool inline = window.width >= 1200 && label.CalcSize(new GUIContent(title)).x < window.width - 810;
            if (inline) GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            L(title); WrappedLabel("当前  " + current.ToString("G6", CultureInfo.InvariantCulture), muted);
            GUILayout.EndVertical();
            if (inline) GUILayout.FlexibleSpace(); else GUILayout.Space(8);
            GUILayout.BeginHorizontal();
            string value = Text(key, current.ToString(CultureInfo.InvariantCulture));
            // Step buttons parse the field with the same limits and clamp after stepping, e.g.
            // value 0.5 with min 0 and step 1 becomes max(0, −0.5) = 0; parse errors go to the
            // status line.
            if (B("−", 42)) try { inputs[key] = Math.Max(min, Numbers.Parse(value, min, max, integer) - step).ToString("G12", CultureInfo.InvariantCulture); } catch (Exception ex) { message = ex.Message; }
            if (B("+", 42)) try { inputs[key] = Math.Min(max, Numbers.Parse(value, min, max, integer) + step).ToString("G12", CultureInfo.InvariantCulture); } catch (Exception ex) { message = ex.Message; }
            // The field is parsed when the queued action runs in Update, not when the button is
            // pressed, so a bad value is reported as that action's failure.
            if (B("应用", 80)) Queue(title, () => apply(Numbers.Parse(inputs[key], min, max, integer)));
            // Read discards the typed value and reloads the current one.
            if (B("读取", 80)) inputs[key] = current.ToString(CultureInfo.InvariantCulture);
            GUILayout.EndHorizontal();
            if (inline) GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }
        /// <summary>
        /// Session-backed numeric option; when a capability is named, controls are disabled unless
        /// Patches.Status has that key set to true, since the value has no effect without that
        /// patch.
        /// </summary>
        private void Setting(string title, string key, double min = 0, double max = float.MaxValue, bool integer = false, string capability = null)
        {
            bool old = GUI.enabled;
            if (capability != null && (!Patches.Status.TryGetValue(capability, out bool ok) || !ok)) { GUI.enabled = false; L(title + "：游戏接口未就绪。"); }
            // A key missing from the session shows Actions.Default(key) as its current value.
            Number(title, key, Game.Session.Get(key, Actions.Default(key)), v => Actions.SetNumber(key, v), min, max, integer, 1);
            GUI.enabled = old;
        }
        /// <summary>
        /// On/off option stored as a number: the click writes 0 when the value read this frame is
        /// on and 1 when it is off.
        /// </summary>
        private void Flag(string title, string key, string capability = null)
        {
            bool old = GUI.enabled;
            if (capability != null && (!Patches.Status.TryGetValue(capability, out bool ready) || !ready)) { GUI.enabled = false; L(title + "：接口未就绪。"); }
            bool value = Game.Session.Flag(key);
            GUILayout.BeginHorizontal(rowStyle);
            WrappedLabel(title, label); GUILayout.FlexibleSpace();
            if (GUILayout.Button(value ? "已开启" : "已关闭", value ? toggleOn : toggleOff, GUILayout.Width(92), GUILayout.MinHeight(50))) Queue(title, () => Actions.SetNumber(key, value ? 0 : 1));
            GUILayout.EndHorizontal();
            GUI.enabled = old;
        }
        /// <summary>
        /// Quick actions plus up to 16 favourite goods, each adding 100; HashSet order decides
        /// which 16 when there are more.
        /// </summary>
        private void HomePage()
        {
            H("常用操作");
            Flag("不耐烦不再增长", "lockImpatience", "ReputationService.AddReputationPenalty");
            Do("清空不耐烦", () => Actions.Impatience(0));
            Flag("居民不因低决心离开", "noLeave", "ResolveService.Leave");
            Do("随机商人到访", () => Actions.Trader(null));
            Do("保存当前聚落", () => { Game.Require(); Game.Save.ForceSaveState(Game.State); });
            H("收藏资源");
            foreach (string id in favorites.Take(16))
            {
                GoodModel good = Game.Catalog.GetGood(id);
                // Unity's object truth test skips favourite IDs that no longer resolve to a good.
                if (good) Do(Actions.Label(good) + " +100", () => Actions.Stock(good, 100, 1));
            }
        }
        private void SearchBar()
        {
            GUILayout.BeginHorizontal();
            WrappedLabel("搜索", label, GUILayout.Width(56));
            // The field name includes the tab so each tab's search box is a separate control;
            // editing the text also returns to page 0.
            string next = MenuField("search." + tab, search);
            if (next != search) { search = next; page = 0; }
            if (B("清空", 84)) { search = ""; page = 0; }
            GUILayout.EndHorizontal();
        }
        /// <summary>
        /// Filters by case-insensitive substring on the display label or, for Unity objects, the
        /// asset name; an empty search matches everything because IndexOf of "" is 0. Shows 7 rows
        /// per page with previous/next buttons.
        /// </summary>
        private void ListModels(IEnumerable<object> source, Func<object, string> extra = null)
        {
            object[] all = source.Where(o => o != null && (Actions.Label(o).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (o is UnityEngine.Object obj && obj.name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))).ToArray();
            // Clamps page to the last non-empty page: 15 items give a last index of (15 − 1) / 7 =
            // 2, so pages 0–2; the "›" button may overshoot and is corrected here on the next
            // pass.
            page = Mathf.Clamp(page, 0, Math.Max(0, (all.Length - 1) / 7));
            foreach (object row in all.Skip(page * 7).Take(7))
            {
                string item = Actions.Label(row) + (extra == null ? "" : "    " + extra(row));
                // Wrap width uses the 290-unit list column when the resources tab is in its wide
                // two-column layout, else the full content width.
                if (GUILayout.Button((selected == row ? "›  " : "   ") + item, selected == row ? listSelected : listButton,
                    GUILayout.MinHeight(Mathf.Max(50, WrapText(item, listButton, tab == 1 && window.width >= 1100 ? 290 : window.width - 290).Length * 32 + listButton.padding.vertical)))) selected = row;
            }
            GUILayout.Space(6);
            GUILayout.BeginHorizontal();
            if (B("‹", 46)) page = Math.Max(0, page - 1);
            // Page count rounds up: (15 + 6) / 7 = 3; at least 1 is shown for an empty list.
            GUILayout.FlexibleSpace(); WrappedLabel($"{page + 1} / {Math.Max(1, (all.Length + 6) / 7)}    共 {all.Length} 项", muted); GUILayout.FlexibleSpace();
            if (B("›", 46)) page++;
            GUILayout.EndHorizontal();
        }
        private void ResourcePage()
        {
            SearchBar();
            GUILayout.BeginHorizontal();
            if (B(onlyOwned ? "仅有库存" : "全部物资")) { onlyOwned = !onlyOwned; page = 0; }
            if (B(onlyFavorites ? "仅收藏" : "全部 / 收藏")) { onlyFavorites = !onlyFavorites; page = 0; }
            GUILayout.EndHorizontal();
            // Both filter toggles combine: with both on, only favourites that currently have stock
            // are listed.
            var goods = Game.Catalog.Goods.Where(g => g && (!onlyOwned || Game.Storage.GetAmount(g.Name) > 0) && (!onlyFavorites || favorites.Contains(g.Name)));
            bool wide = window.width >= 1100;
            // At 1100 units or wider the list and the detail panel sit side by side; narrower
            // windows stack them.
            if (wide) { GUILayout.BeginHorizontal(); GUILayout.BeginVertical(GUILayout.Width(290)); }
            ListModels(goods.Cast<object>(), o => Game.Storage.GetAmount(((GoodModel)o).Name).ToString());
            if (wide) { GUILayout.EndVertical(); GUILayout.Space(18); GUILayout.BeginVertical(); }
            ResourceDetail();
            if (wide) { GUILayout.EndVertical(); GUILayout.EndHorizontal(); }
        }
        private void ResourceDetail()
        {
            // The detail panel only acts on a selected GoodModel; any other selection shows the
            // prompt.
            if (!(selected is GoodModel good)) { H("选择资源"); WrappedLabel("点击列表中的物资，在这里修改数量、收藏或设置最低库存。", muted); return; }
            H(Actions.Label(good)); WrappedLabel("库存  " + Game.Storage.GetAmount(good.Name), muted);
            GUILayout.BeginHorizontal(); amount = MenuField("resource.amount", amount, GUILayout.Width(130));
            // Each button passes the parsed amount and its mode number (0, 1 or 2) to
            // Actions.Stock; the amount is parsed as a non-negative int when the action runs.
            foreach (var entry in new[] { ("设为", 0), ("增加", 1), ("减少", 2) })
                if (B(entry.Item1, 84)) Queue(entry.Item1, () => Actions.Stock(good, (int)Numbers.Parse(amount, 0, int.MaxValue, true), entry.Item2));
            GUILayout.EndHorizontal();
            // HashSet.Add returns false for an existing entry, which turns this into a toggle; the
            // set is saved at once in the same '|' format Awake reads.
            Do(favorites.Contains(good.Name) ? "取消收藏" : "收藏资源", () => { if (!favorites.Add(good.Name)) favorites.Remove(good.Name); favoriteConfig.Value = string.Join("|", favorites); });
            // Registers a floor for this good in the session; Maintain tops the store back up to
            // it about once per second.
            Do("按输入值保持最低库存", () => { int minimum = (int)Numbers.Parse(amount, 0, int.MaxValue, true); Game.Mark(); Game.Session.MinimumStock[good.Name] = minimum; });
            if (Game.Session.MinimumStock.TryGetValue(good.Name, out int keep))
            {
                L("最低库存：" + keep);
                Do("停止此资源补给", () => Game.Session.MinimumStock.Remove(good.Name));
            }
            // Adds to every favourite in one action; goods added before a failure stay added.
            Do("收藏资源各增加输入数量", () => { int each = (int)Numbers.Parse(amount, 0, int.MaxValue, true); foreach (string id in favorites) Actions.Stock(Game.Catalog.GetGood(id), each, 1); }, "将对收藏列表中的资源逐项增加输入数量。已经增加的资源不会自动撤回。");
        }
        private void ResidentsPage()
        {
            SearchBar();
            // Only races the player has access to and that exist in this settlement are listed.
            var races = Game.Catalog.Races.Where(r => r && r.HasAccessTo() && Game.Races.HasRace(r));
            ListModels(races.Cast<object>(), o => Game.Villagers.GetRaceAmount(((RaceModel)o).Name) + " 人");
            if (selected is RaceModel race)
            {
                GUILayout.BeginHorizontal(); raceCount = MenuField("race.count", raceCount, GUILayout.Width(100));
                // Resident count is parsed with bounds 1–100 when the action runs.
                Do("添加居民", () => Actions.Spawn(race, (int)Numbers.Parse(raceCount, 1, 100, true))); GUILayout.EndHorizontal();
                // Writes the selected race's current resolve directly; the options below only
                // change the target it drifts toward.
                Number("当前决心", "raceResolve", Game.Resolve.GetResolveFor(race.Name), v => { Game.Mark(); Game.Resolve.SetRaceResolve(race.Name, (float)v); }, -1000, 1000);
            }
            Setting("持续决心加成", "resolveBonus", -1000, 1000, false, "ResolveService.CalculateTargetResolve");
            Flag("限制目标决心下限", "lockResolve", "ResolveService.CalculateTargetResolve");
            Setting("目标决心下限", "resolveFloor", -1000, 1000);
            L("当前决心仍按原生速度向目标变化；需要立即调整时使用上方当前决心。");
            Flag("防止低决心离开", "noLeave", "ResolveService.Leave");
            Flag("阻止居民死亡", "noDeath", "Villager.DieAsync");
            Flag("居民不消耗食物 / 需求物资", "noFood", "EffectsService.GetChanceForNoConsumption");
            Setting("移动倍率", "moveSpeed", 0.01, float.MaxValue, false, "EffectsService.GetActorSpeed");
            Setting("搬运倍率", "carry", 0.01, float.MaxValue, false, "EffectsService.GetActorCapacity");
            Setting("每栋住房增加容量", "housing", 0, 1000, true, "EffectsService.GetHouseCapacity");
            Do("下一批移民到来", () => { Game.Require(); if (Game.Newcomers.AreNewcomersWaitning()) throw new InvalidOperationException("还有待选择的移民。"); Game.Mark(); Game.Newcomers.ForceNewcomersArrival(); });
        }
        private void SettlementPage()
        {
            // Upper bound is the impatience value that loses the game, read at draw time.
            Number("不耐烦", "impatience", Game.Reputation.ReputationPenalty.Value, v => Actions.Impatience((float)v), 0, Game.Reputation.GetReputationPenaltyToLoose());
            Flag("不耐烦不再增长", "lockImpatience", "ReputationService.AddReputationPenalty");
            // Apply runs inside an already queued action, whose pending slot Update has cleared,
            // so reaching the win threshold can queue a second, confirmed action instead of acting
            // at once; lower values apply immediately.
            Number("声望（达到阈值会胜利）", "reputation", Game.Reputation.Reputation.Value, v => { if (v >= Game.Reputation.GetReputationToWin()) Queue("设置声望", () => Actions.Reputation((float)v), "目标声望将触发聚落胜利与永久进度结算，继续？"); else Actions.Reputation((float)v); }, 0, Game.Reputation.GetReputationToWin());
            L($"敌意等级 {Game.Hostility.Level.Value} · 本级点数 {Game.Hostility.Points.Value}");
            // Shows 0 as current because the entered value is a change in hostility points, not a
            // target.
            Number("增加 / 减少敌意点数（增量）", "hostility", 0, v => Actions.Hostility((int)v), -100000, 100000, true);
            Flag("敌意不再增长", "lockHostility", "HostilityService.ChangePoints");
            // Lists each hostility source key from game state with its current amount.
            foreach (var source in Game.State.hostility.sources)
                L(source.Key + "：" + Game.Hostility.GetSourceAmount(source.Key));
        }
        /// <summary>
        /// Two catalogs share one list: catalogMode 0 lists accessible buildings with ownership, 1
        /// lists accessible perk effects with their stack counts; switching clears selection and
        /// page.
        /// </summary>
        private void EffectsPage()
        {
            GUILayout.BeginHorizontal();
            if (B("建筑蓝图")) { catalogMode = 0; selected = null; page = 0; }
            if (B("基石 / 奖励效果")) { catalogMode = 1; selected = null; page = 0; }
            GUILayout.EndHorizontal(); SearchBar();
            if (catalogMode == 0)
            {
                ListModels(Game.Catalog.Buildings.Where(h => h && h.HasAccessTo()).Cast<object>(), o => Game.Content.IsUnlocked((BuildingModel)o) ? "已拥有" : "未拥有");
                if (selected is BuildingModel building) Do("解锁所选蓝图", () => Actions.Blueprint(building));
                Do("增加一次自由蓝图选择", () => { Game.Mark(); Game.Blueprints.GrantWildPick(); });
                Do("按原费用重抽蓝图", Advanced.RerollBlueprint);
            }
            else
            {
                ListModels(Game.Catalog.effects.Where(m => m && m.IsPerk && m.HasAccessTo()).Cast<object>(), o => "层数 " + Game.Perks.GetStacks(((EffectModel)o).Name));
                if (selected is EffectModel effect)
                {
                    L(Actions.Label(effect)); L(effect.Description);
                    Do("添加一层", () => Actions.Effect(effect, false));
                    // Removal is only offered for effects Actions.Removable accepts, and asks for
                    // confirmation first.
                    if (Actions.Removable(effect)) Do("移除一层", () => Actions.Effect(effect, true), "移除这一层的持续效果；已经获得的一次性收益不会回退。");
                    else L("此类效果暂不提供逆向移除。");
                }
                Do("增加一次基石选择", Advanced.ExtraCornerstone);
                Do("使用剩余次数重抽基石", Advanced.RerollCornerstone);
            }
        }
        /// <summary>
        /// Production multipliers, each tied to the patch that applies it; instant build has no
        /// capability check and is applied by Maintain.
        /// </summary>
        private void ProductionPage()
        {
            Setting("生产速度倍率", "productionSpeed", 0.01, float.MaxValue, false, "EffectsService.GetProductionRate");
            Setting("产出数量倍率", "productionAmount", 0, float.MaxValue, false, "EffectsService.GetProduction");
            Setting("建造速度倍率", "constructionSpeed", 0.01, float.MaxValue, false, "EffectsService.GetConstructionRate");
            Setting("新施工材料费用倍率", "constructionCost", 0, 1000, false, "EffectsService.GetConstructionCostRate");
            Flag("材料送齐后立即建成", "instantBuild");
            // The returned count goes to the log only; the status line just reports completion.
            Do("完成材料已齐的施工", () =>
            {
                int count = Actions.CompleteConstruction();
                Logger.LogInfo("Scheduled construction completion: " + count);
            });
            L("完成操作在解除暂停后由原生施工流程处理；材料未齐的建筑保留。");
            Setting("炉火燃料消耗倍率（0 为不再消耗）", "fuelConsumption", 0, float.MaxValue, false, "EffectsService.GetBurningTime");
            Setting("献祭消耗倍率", "sacrificeConsumption", 0.01, float.MaxValue, false, "EffectsService.GetHearthSacraficeRate");
            Setting("林地事件速度倍率", "eventSpeed", 0.01, float.MaxValue, false, "EffectsService.GetRelicWorkingTime");
            Flag("采集点与湖泊不耗尽", "noResourceDepletion", "ResourceDeposit.RemoveCharge");
            Flag("矿脉不消耗储量", "noOreDepletion", "Ore.RemoveMainCharge");
            Flag("树木不耗尽（开启后伐木不再腾出空地）", "noTreeDepletion", "NaturalResource.RemoveCharge");
            Do("补满现存矿脉", Advanced.RefillOre);
        }
        /// <summary>
        /// Edits a rate as a duration: the field shows 1 / stored rate and Apply stores 1 / entered
        /// value, so entering 0.5 stores 2 and a stored 4 shows 0.25. The lower bound is positive
        /// so the division is defined.
        /// </summary>
        private void IntervalSetting(string title, string key, string capability)
        {
            bool old = GUI.enabled;
            // Unlike Setting, a missing capability only disables the controls, with no explanatory
            // label.
            GUI.enabled = old && Patches.Status.TryGetValue(capability, out bool ready) && ready;
            Number(title, key + ".duration", 1 / Game.Session.Get(key, 1), v => Actions.SetNumber(key, 1 / v),
                2.938736052218037e-39, 100, false, 0.1);
            GUI.enabled = old;
        }
        private void TradePage()
        {
            GUILayout.BeginHorizontal();
            string[] names = { "到访 / 补货", "价格 / 周期", "召唤商人" };
            for (int i = 0; i < names.Length; i++)
                if (GUILayout.Button(names[i], tradePage == i ? selectedButton : button, GUILayout.Width(148), GUILayout.MinHeight(50)))
                { tradePage = i; scroll = Vector2.zero; }
            GUILayout.EndHorizontal();
            GUILayout.Space(18);
            if (tradePage == 0)
            {
                H("当前来访");
                Flag("延长当前商人停留", "stayTrader");
                H("一次补货");
                // Seeding the input before Number runs makes Text keep "100" as the default rather
                // than the trader's current minimum.
                if (!inputs.ContainsKey("traderStock")) inputs["traderStock"] = "100";
                // Current value is the smallest quantity among the trader's goods; Apply raises
                // each good to at least the entered number.
                Number("现有每种商品补至至少", "traderStock", Advanced.TraderMinimum(),
                    v => Advanced.Restock((int)v), 0, int.MaxValue, true);
                L("仅补充当前商人已有的商品，数量已足够的不会减少。当前值为这些商品中最少的数量。");
                WrappedLabel("交易窗口打开时可直接补货，保留已选交易数量。", muted);
                WrappedLabel("不重复发放蓝图 / 基石，不自动补充下一位商人。", muted);
                H("结束来访");
                Do("让当前商人离开", () =>
                {
                    Game.Require();
                    // Refuses while the trade window holds transactions locked, so the departure
                    // cannot interrupt an open trade.
                    if (Game.Trade.AreTransactionsLocked()) throw new InvalidOperationException("请先关闭原生交易窗口。");
                    Game.Mark(); Game.Trade.ForceTraderDeparture();
                }, "当前商人会离开，未购买商品将无法继续购买。");
            }
            else if (tradePage == 1)
            {
                H("商品价格");
                Setting("购买商品价格倍率", "buyPrice", 0.001, 100000, false, "TradeService.GetBuyValueInCurrency");
                Setting("出售商品价格倍率", "sellPrice", 0.001, 100000, false, "TradeService.GetValueInCurrency");
                H("来访与移民 · 时间倍率越小越快");
                IntervalSetting("商人到访等待时间倍率", "traderInterval", "EffectsService.GetTraderIntervalRate");
                IntervalSetting("新移民等待时间倍率", "newcomersInterval", "EffectsService.GetNewcomersIntervalRate");
                L("1 为原速；0.5 等待减半；2 等待翻倍。");
                WrappedLabel("暴风雨等原生限制仍生效。旧档速度不变，按等效时间显示。", muted);
                H("贸易路线");
                Setting("贸易路线速度倍率（越大越快）", "routeSpeed", 0.01, float.MaxValue, false, "EffectsService.GetTradeRoutesSpeed");
                Setting("贸易路线补给费用倍率", "routeCost", 0, float.MaxValue, false, "EffectsService.GetTradeRoutesFuel");
            }
            else
            {
                // Trader catalog is filtered only by the search text, without an access check.
                SearchBar(); ListModels(Game.Catalog.traders.Cast<object>());
                GUILayout.Space(12);
                if (selected is TraderModel trader) Do("所选商人立即到访", () => Actions.Trader(trader));
                Do("随机商人到访", () => Actions.Trader(null));
            }
        }
        /// <summary>
        /// One row per water type with remaining water over tank capacity, and a fill button for
        /// each.
        /// </summary>
        private void WaterPage()
        {
            foreach (WaterModel water in Game.Catalog.Waters)
            {
                if (!water) continue;
                L(Actions.Label(water.good) + $"：{Game.Rain.CountWaterLeft(water)} / {Game.Rain.CountTanksCapacity(water)}");
                Do("补满 " + Actions.Label(water.good), () => Actions.FillWater(water));
            }
            Setting("水箱容量倍率", "waterCapacity", 1, 10000, false, "RainpunkService.CountTanksCapacity");
            Flag("雨引擎不耗水", "noWater", "StorageService.Remove");
            Flag("雨引擎不产生新囊肿", "noBlight", "RainpunkService.IsWaterSpawningBlight");
            Flag("停止疫腐增加炉火腐化", "noCorruption", "BlightService.CalculateFrameCorruption");
            Do("清除现有囊肿", () => Actions.ClearBlight());
            Do("清零炉火腐化", Actions.ClearCorruption);
        }
        private void EventsPage()
        {
            // While the menu holds the pause lock and time had been running, the field shows
            // menuResumeScale, the speed the game returns to, instead of the paused scale.
            Number("游戏速度（菜单暂停时显示收起后速度）", "speed", lockedTime != null && resumeTime ? menuResumeScale : Game.Time.Scale.Value, v => ChangeSpeed((float)v), 0, 100);
            L("当前季节：" + Game.State.gameplay.season);
            // Steps to the next season modulo 3, so the last season wraps to the first.
            Do("进入下一季节", () => { Game.Mark(); Game.Calendar.SetNewSeason((Season)(((int)Game.State.gameplay.season + 1) % 3)); }, "会触发正常季节变化，订单、移民、疫腐和事件可能受到影响。");
            // Offers a direct switch to every season except the current one; each lambda captures
            // its own loop variable.
            foreach (Season season in Enum.GetValues(typeof(Season)))
                if (season != Game.State.gameplay.season)
                    Do("切换季节：" + season, () => { Game.Mark(); Game.Calendar.SetNewSeason(season); }, "执行原生季节切换，可能触发事件、疫腐与计时变化。继续？");
            H("订单");
            // Only started, unfinished, unfailed orders with a model name, at most 20.
            foreach (OrderState order in Game.Orders.Orders.Where(o => o.started && !o.completed && !o.isFailed && !string.IsNullOrEmpty(o.model)).Take(20))
                Do("完成：" + order.model, () => Actions.CompleteOrder(order), "直接完成此订单并领取正常奖励，跳过未满足条件；不会重复领取已完成订单。");
            H("已开始的林地事件");
            // Only glade events whose investigation has started but not finished, at most 20.
            foreach (Relic relic in Game.Buildings.Relics.Values.Where(r => r && r.IsInvestigationStarted() && !r.IsInvestigationFinished()).Take(20))
                Do("完成工作：" + Actions.Label(relic.model), () => Actions.FinishEvent(relic));
            L("事件仍需在原生界面选择方案、送齐材料并满足订单条件；完成后按原生流程搬运奖励。");
            H("未揭示林地（隐藏信息）");
            // Up to 60 undiscovered glades, labelled with danger level and centre field
            // coordinates.
            foreach (GladeState glade in Game.Glades.Glades.Where(g => !g.wasDiscovered).Take(60))
            {
                Vector2Int center = Game.Glades.GetCenterField(glade);
                Do($"揭示 {glade.dangerLevel} · ({center.x}, {center.y})", () => Advanced.Reveal(glade), "揭示林地会正常增加敌意并启动危险事件，不会自动清除周围树木。继续？");
            }
            Do("直接完成聚落", () => Actions.Reputation(Game.Reputation.GetReputationToWin()), "将直接获胜，执行奖励和永久进度结算。继续？");
        }
        /// <summary>
        /// Edits the permanent profile. Currencies work whenever the profile is loaded; levels and
        /// capital upgrades only outside a settlement.
        /// </summary>
        private void MetaPage()
        {
            if (!Game.MetaReady) { L("永久档案尚未加载。"); return; }
            L("这里修改永久档案，影响以后的聚落。与仓库物资不同。");
            SearchBar();
            ListModels(Game.Catalog.metaCurrencies.Cast<object>(), o => Game.MetaMoney.GetAmount((MetaCurrencyModel)o).ToString());
            if (selected is MetaCurrencyModel meta)
            {
                amount = MenuField("meta.amount", amount);
                Do("增加永久资源", () => Actions.MetaCurrency(meta, (int)Numbers.Parse(amount, 0, int.MaxValue, true), false), "增加永久资源并立即保存档案，恢复菜单默认不会撤回。继续？");
                Do("减少永久资源", () => Actions.MetaCurrency(meta, (int)Numbers.Parse(amount, 0, int.MaxValue, true), true), "减少永久资源并立即保存档案。继续？");
            }
            H("等级与城堡升级");
            if (Game.Ready) { L("等级和城堡升级请在主菜单或世界地图操作。"); return; }
            // Minimum is the current level, so the field can only raise it; maximum is the last
            // index of the level table, and Apply queues a second, confirmed action.
            Number("永久等级（游戏索引）", "metaLevel", Game.Meta.Level.level, v =>
                Queue("提升永久等级", () => Advanced.Level((int)v), "将发放新增等级奖励并保存永久档案。继续？"),
                Game.Meta.Level.level, Game.Ironman.MetaConfig.levels.Length - 1, true);
            // Lists up to 40 accessible, not yet unlocked capital upgrades across all structures,
            // filtered by the shared search text.
            foreach (CapitalUpgradeModel upgrade in Game.Catalog.capitalStructures.SelectMany(s => s.upgrades).Where(u =>
                u && u.HasAccessTo() && !Game.Meta.Capital.unlockedUpgrades.Contains(u.Name) &&
                (search.Length == 0 || Actions.Label(u).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)).Take(40))
                Do("解锁：" + Actions.Label(upgrade), () => Advanced.Upgrade(upgrade), "免费解锁这项城堡升级并发放奖励。需要已达到等级并完成分支前置升级。继续？");
        }
        private void SettingsPage()
        {
            Number("界面缩放", "scale", uiScale.Value, v => uiScale.Value = (float)v, 0.8, 1.8, false, 0.1);
            // Releasing and reacquiring locks makes the pause setting take effect while the menu
            // is open.
            if (B((pauseMenu.Value ? "[开] " : "[关] ") + "打开菜单暂停聚落")) { pauseMenu.Value = !pauseMenu.Value; ReleaseLocks(); AcquireLocks(); }
            L("快捷键：" + hotkey.Value + "（可在 BepInEx 配置中修改）");
            L("菜单选项写入当前聚落存档，不会自动带入新局。恢复默认不撤回物资、居民、基石或永久进度。");
            if (Game.Ready)
            {
                Do("恢复本局菜单默认", () =>
                {
                    // Reset clears the session options, then forces the session valid and schema 1
                    // again and drops cached inputs so fields reload live values.
                    var session = Game.Session; session.Reset(); session.Invalid = false; session.Schema = 1; inputs.Clear();
                }, "关闭本菜单的持续功能，恢复默认倍率；已经发生的修改及修改标记保留。");
            }
            H("成就与分数");
            WrappedLabel("保留成就。使用修改后，阻止已识别的 Steam 排行榜上传；其他模组自行接入的排行榜不在覆盖范围。", muted);
            GUILayout.Space(16);
            // Counts patches that reported failure; the list shows every entry in Patches.Status
            // with a mark.
            int diagnosticIssues = Patches.Status.Count(pair => !pair.Value);
            if (B((showDiagnostics ? "收起" : "展开") + "接口诊断 · " + diagnosticIssues + " 项不可用"))
                showDiagnostics = !showDiagnostics;
            if (showDiagnostics)
                foreach (var state in Patches.Status) WrappedLabel((state.Value ? "✓ " : "× ") + state.Key, muted);
        }

        /// <summary>
        /// Also true on the frame the hotkey is pressed, before open is set, and while
        /// drainingInput is set after closing, so those key and button presses do not reach the
        /// game.
        /// </summary>
        public bool CapturesInput => open || drainingInput ||
            (Keyboard.current != null && Keyboard.current[hotkey.Value].wasPressedThisFrame);
        private void BeginInputCapture()
        {
            drainingInput = false;
            ResetNativePointer();
        }
        /// <summary>
        /// Draining starts on close and lasts at least until two frames have passed.
        /// </summary>
        private void EndInputCapture()
        {
            drainingInput = true;
            releaseAfterFrame = Time.frameCount + 2;
            ResetNativePointer();
        }
        /// <summary>
        /// Each frame while draining, any held key or mouse button pushes the release frame two
        /// frames ahead; capture ends only after everything is up and that frame has passed, so a
        /// click that closed the menu is not also seen by the game.
        /// </summary>
        private void UpdateInputCapture()
        {
            if (!drainingInput) return;
            Mouse mouse = Mouse.current;
            bool held = (Keyboard.current?.anyKey.isPressed ?? false) || mouse != null &&
                (mouse.leftButton.isPressed || mouse.rightButton.isPressed || mouse.middleButton.isPressed ||
                    mouse.forwardButton.isPressed || mouse.backButton.isPressed);
            if (held)
            {
                releaseAfterFrame = Time.frameCount + 2;
                return;
            }
            if (Time.frameCount <= releaseAfterFrame) return;
            ResetNativePointer();
            drainingInput = false;
        }

        /// <summary>
        /// Deactivates the current UI input module and, through reflection on InputService's
        /// mouseButtons array, sets every bool field of each entry to false; if the field is absent
        /// or not an array it does nothing, and errors are only logged.
        /// </summary>
        private static void ResetNativePointer()
        {
            EventSystem.current?.currentInputModule?.DeactivateModule();
            try
            {
                var field = AccessTools.Field(typeof(InputService), "mouseButtons");
                if (field?.GetValue(Game.Input) is not Array states) return;
                foreach (object state in states)
                    foreach (FieldInfo candidate in state.GetType().GetFields(
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                        if (candidate.FieldType == typeof(bool)) candidate.SetValue(state, false);
            }
            catch (Exception ex) { Live?.Warn("重置菜单鼠标状态：" + ex.Message); }
        }

        /// <summary>
        /// Greedy per-character wrap: characters are added until the measured width minus padding
        /// exceeds the limit. Each paragraph yields at least one line, empty ones included, and a
        /// single character wider than the limit still gets its own line.
        /// </summary>
        private string[] WrapText(string text, GUIStyle style, float width)
        {
            var lines = new List<string>();
            // The limit never drops below two font sizes, e.g. 44 for a 22-point style, so very
            // narrow areas still wrap.
            width = Mathf.Max(style.fontSize * 2, width - style.padding.horizontal - 4);
            // Requesting the glyphs first keeps CalcSize measurements correct for characters the
            // dynamic font has not yet rendered.
            style.font.RequestCharactersInTexture(text, style.fontSize, style.fontStyle);
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (char character in paragraph)
                {
                    string next = line + character;
                    if (line.Length > 0 && style.CalcSize(new GUIContent(next)).x - style.padding.horizontal > width)
                    {
                        lines.Add(line);
                        line = character.ToString();
                    }
                    else line = next;
                }
                lines.Add(line);
            }
            return lines.ToArray();
        }
        /// <summary>
        /// Word-wrapped label with a per-index cache; the Layout event reserves height from the
        /// cached lines, and only the Repaint event draws them, line by line.
        /// </summary>
        private void WrappedLabel(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            int index = textIndex++;
            if (!textLayouts.TryGetValue(index, out TextLayout cache))
                textLayouts[index] = cache = new TextLayout { Width = Mathf.Max(100, window.width - 290) };
            if (cache.Text != text || !ReferenceEquals(cache.Style, style) || cache.Lines == null)
            {
                cache.Text = text;
                cache.Style = style;
                cache.Lines = WrapText(text, style, cache.Width);
            }
            // Line height is at least 1.5 × font size, rounded up, plus 2: a 22-point style gives
            // ceil(33) + 2 = 35.
            float lineHeight = Mathf.Ceil(Mathf.Max(style.lineHeight, style.fontSize * 1.5f)) + 2;
            float height = cache.Lines.Length * lineHeight + style.padding.vertical;
            Rect area = GUILayoutUtility.GetRect(0, 100000, height, height, style, options);
            if (Event.current.type != EventType.Repaint) return;
            // When the actual rect width differs from the cached width by more than half a unit,
            // lines are re-wrapped; the new line count affects the height reserved from the next
            // pass on.
            if (Mathf.Abs(area.width - cache.Width) > 0.5f)
            {
                cache.Width = area.width;
                cache.Lines = WrapText(text, style, area.width);
            }
            for (int i = 0; i < cache.Lines.Length; i++)
                style.Draw(new Rect(area.x, area.y + i * lineHeight, area.width, lineHeight + style.padding.vertical), new GUIContent(cache.Lines[i]), false, false, false, false);
        }

        /// <summary>
        /// Creates a 1×1 texture of one colour, hidden from the scene and registered for
        /// DisposeTheme.
        /// </summary>
        private Texture2D Solid(Color color)
        {
            var texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, color); texture.Apply();
            texture.hideFlags = HideFlags.HideAndDontSave; themeTextures.Add(texture);
            return texture;
        }
        /// <summary>
        /// A 3×3 texture with the fill colour in the centre pixel and the edge colour around it;
        /// with the styles' 1-pixel border and point filtering it draws as a filled box with a
        /// sharp one-pixel outline.
        /// </summary>
        private Texture2D Outlined(Color fill, Color edge)
        {
            var texture = new Texture2D(3, 3);
            for (int y = 0; y < 3; y++) for (int x = 0; x < 3; x++) texture.SetPixel(x, y, x == 1 && y == 1 ? fill : edge);
            texture.filterMode = FilterMode.Point; texture.Apply();
            texture.hideFlags = HideFlags.HideAndDontSave; themeTextures.Add(texture);
            return texture;
        }
        /// <summary>
        /// Assigns backgrounds and text colour to the idle, hover/focus and pressed states,
        /// including the "on" variants used by selected toggles and buttons.
        /// </summary>
        private static void FillStates(GUIStyle style, Texture2D idle, Texture2D hover, Texture2D pressed, Color text)
        {
            foreach (var state in new[] { style.normal, style.onNormal }) { state.background = idle; state.textColor = text; }
            foreach (var state in new[] { style.hover, style.onHover, style.focused, style.onFocused })
            { state.background = hover; state.textColor = text; }
            foreach (var state in new[] { style.active, style.onActive }) { state.background = pressed; state.textColor = text; }
        }
        /// <summary>
        /// Builds fonts, textures and styles once; windowStyle is assigned last and serves as the
        /// "already built" flag, so a failure part way leads to a retry on the next frame.
        /// </summary>
        private void EnsureTheme()
        {
            if (windowStyle != null) return;
            font = Font.CreateDynamicFontFromOSFont(new[] { "Microsoft YaHei", "SimHei", "Arial" }, 22);
            background = Solid(new Color(0.075f, 0.085f, 0.082f, 1)); shade = Solid(new Color(0, 0, 0, 0.3f));
            Texture2D plain = Outlined(new Color(0.200f, 0.240f, 0.210f, 1), new Color(0.40f, 0.46f, 0.39f, 1));
            Texture2D over = Outlined(new Color(0.300f, 0.340f, 0.270f, 1), new Color(0.86f, 0.73f, 0.47f, 1));
            Texture2D press = Outlined(new Color(0.39f, 0.32f, 0.18f, 1), new Color(0.86f, 0.73f, 0.47f, 1));
            Texture2D inset = Outlined(new Color(0.045f, 0.055f, 0.05f, 1), new Color(0.33f, 0.38f, 0.32f, 1));
            Color accent = new Color(0.86f, 0.73f, 0.47f, 1), text = new Color(0.91f, 0.90f, 0.84f, 1);
            label = new GUIStyle { font = font, fontSize = 22, wordWrap = false, richText = false, alignment = TextAnchor.UpperLeft, padding = new RectOffset(2, 2, 5, 5), stretchWidth = true };
            label.normal.textColor = text;
            heading = new GUIStyle(label) { fontSize = 26, fontStyle = FontStyle.Bold };
            button = new GUIStyle { font = font, fontSize = 20, wordWrap = true, alignment = TextAnchor.MiddleCenter, fixedHeight = 0, padding = new RectOffset(14, 14, 10, 10), margin = new RectOffset(3, 3, 4, 4), border = new RectOffset(1, 1, 1, 1) };
            FillStates(button, plain, over, press, text);
            stepButton = new GUIStyle(button) { padding = new RectOffset(4, 4, 8, 8) };
            navButton = new GUIStyle(button) { fontSize = 19, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(16, 8, 9, 9) };
            FillStates(navButton, background, plain, press, new Color(0.64f, 0.68f, 0.63f, 1));
            selectedButton = new GUIStyle(navButton); FillStates(selectedButton, press, press, press, accent);
            field = new GUIStyle { font = font, fontSize = 22, alignment = TextAnchor.MiddleLeft, fixedHeight = 50, padding = new RectOffset(10, 10, 8, 8), margin = new RectOffset(3, 3, 4, 4), border = new RectOffset(1, 1, 1, 1) };
            FillStates(field, inset, over, inset, text);
            muted = new GUIStyle(label) { fontSize = 18, padding = new RectOffset(2, 2, 3, 5) }; muted.normal.textColor = new Color(0.68f, 0.72f, 0.66f, 1);
            section = new GUIStyle(heading) { fontSize = 20, margin = new RectOffset(0, 0, 22, 12) }; section.normal.textColor = accent;
            rowStyle = new GUIStyle { padding = new RectOffset(16, 16, 12, 12), margin = new RectOffset(0, 0, 5, 5) };
            rowStyle.normal.background = Solid(new Color(0.105f, 0.120f, 0.110f, 1));
            listButton = new GUIStyle(button) { alignment = TextAnchor.MiddleLeft, fontSize = 20, padding = new RectOffset(12, 12, 8, 8), margin = new RectOffset(0, 0, 3, 3) };
            FillStates(listButton, background, plain, press, text);
            listSelected = new GUIStyle(listButton); FillStates(listSelected, press, press, press, accent);
            toggleOn = new GUIStyle(button); FillStates(toggleOn, press, over, press, accent);
            toggleOff = new GUIStyle(button); FillStates(toggleOff, plain, over, press, new Color(0.65f, 0.69f, 0.65f, 1));
            windowStyle = new GUIStyle(GUI.skin.window) { padding = new RectOffset(24, 24, 20, 20) };
            FillStates(windowStyle, background, background, background, Color.white);
        }
        /// <summary>
        /// Combines the user scale (clamped to 0.8–1.8) with a resolution factor (screen height /
        /// 1080, clamped to 1–1.75), then caps it so at least 760×560 units fit. At 1280×720 with
        /// scale 1.8 the caps are 1.684 and 1.286, so 1.286 is used.
        /// </summary>
        private float EffectiveScale()
        {
            float resolutionScale = Mathf.Clamp(Screen.height / 1080f, 1, 1.75f);
            return Mathf.Min(Mathf.Clamp(uiScale.Value, 0.8f, 1.8f) * resolutionScale,
                Screen.width / 760f, Screen.height / 560f);
        }
        private void DisposeTheme()
        {
            foreach (Texture2D texture in themeTextures) if (texture) Destroy(texture);
            themeTextures.Clear();
        }

        /// <summary>
        /// Scores stay blocked once the permanent profile was changed through the menu (persisted
        /// in config), or any modification was seen this run, or the current session is marked
        /// modified.
        /// </summary>
        public bool BlockScores => permanentChanged.Value || seenModified || Game.Session?.Modified == true;

        /// <summary>
        /// Binds configuration, restores favourites and applies patches; the settlement editing
        /// switch depends only on the save serialization patch, and an initialization exception
        /// turns it off.
        /// </summary>
        private void Awake()
        {
            Live = this;
            hotkey = Config.Bind("Menu", "Hotkey", Key.F8, "打开/收起菜单。");
            uiScale = Config.Bind("Menu", "Scale", 1f, "界面缩放。");
            pauseMenu = Config.Bind("Menu", "Pause", true, "菜单打开时暂停聚落。");
            favoriteConfig = Config.Bind("Menu", "Favorites", "", "收藏的资源 ID。");
            permanentChanged = Config.Bind("Progress", "PermanentModified", false, "曾用菜单修改永久档案，禁止排行榜提交。");
            foreach (string id in favoriteConfig.Value.Split('|')) if (id.Length > 0) favorites.Add(id);
            harmony = new Harmony("cc.torvotix.stormcontrol");
            try { Patches.Init(harmony); SaveReady = Patches.Status.TryGetValue("DefaultContractResolver.CreateProperties", out bool ready) && ready; }
            catch (Exception ex) { Warn("初始化失败：" + ex); SaveReady = false; }
            Logger.LogInfo("StormControl 0.1.6 loaded; F8; Selrelia · torvotix.cc; save=" + SaveReady);
        }
        public void Warn(string text)
        {
            Logger.LogWarning(text);
        }
        public void NoteModification() => seenModified = true;
        /// <summary>
        /// Records the profile change in config so it outlives this session, and also marks the
        /// current session when a settlement is loaded.
        /// </summary>
        public void MarkPermanent() { permanentChanged.Value = true; if (Game.Ready) Game.Session.Modified = true; }
        /// <summary>
        /// Per-frame driver: input draining, hotkey and Escape handling, state-change reset, lock
        /// upkeep, the single deferred action, and the once-per-second Maintain pass.
        /// </summary>
        private void Update()
        {
            try
            {
                UpdateInputCapture();
                Keyboard keys = Keyboard.current;
                if (keys != null && keys[hotkey.Value].wasPressedThisFrame) SetOpen(!open);
                else if (open && keys != null && keys.escapeKey.wasPressedThisFrame)
                {
                    // Escape first dismisses an open confirmation and only closes the menu when
                    // none is showing.
                    if (confirmAction != null) { confirmAction = null; confirmText = null; }
                    else SetOpen(false);
                }
                // A new state object means the old services may be gone, so locks are dropped and
                // selection, page, confirmation and pending action are cleared; a loaded save
                // already marked modified also sets seenModified.
                if (!ReferenceEquals(lastState, Game.State))
                {
                    ReleaseLocks();
                    lastState = Game.State;
                    selected = null; page = 0; confirmAction = null; pending = null;
                    if (lastState != null) seenModified |= SaveContract.For(lastState).Modified;
                }
                // Called every frame while open, so locks lost to a state change or a failed speed
                // change are retaken.
                if (open) AcquireLocks();
                // The pending slot is cleared before the action runs, so an action may queue a
                // follow-up, e.g. a confirmation; outcome and inner exception message go to the
                // status line and log.
                if (pending != null) { var action = pending; string name = pendingName; pending = null; try { action(); message = name + "：完成。"; Logger.LogInfo(message); } catch (Exception ex) { message = name + "：" + (ex.InnerException ?? ex).Message; Logger.LogWarning(message); } }
                if (Time.unscaledTime >= nextRefresh) { nextRefresh = Time.unscaledTime + 1; Maintain(); }
            }
            catch (Exception ex) { message = "菜单状态异常：" + ex.Message; ReleaseLocks(); open = false; Warn(ex.ToString()); }
        }
        /// <summary>
        /// Applies persistent session options under the same conditions DrawPage uses to enable
        /// editing.
        /// </summary>
        private void Maintain()
        {
            if (!Game.Ready || Game.Reputation.IsGameFinished() || Game.Save.IsSaving.Value || Game.Session.Invalid) return;
            SessionData session = Game.Session;
            seenModified |= session.Modified;
            // Iterates a snapshot of the floors; for each known good below its floor it stores the
            // difference, e.g. floor 50 with 30 in stock stores 20, and marks the session
            // modified.
            foreach (var pair in session.MinimumStock.ToArray())
                if (Game.Catalog.GetGood(pair.Key) && Game.Storage.GetAmount(pair.Key) is int amount && amount < pair.Value)
                { session.Modified = true; Game.Storage.Store(new Good(pair.Key, pair.Value - amount), StorageOperationType.Depot); }
            // Resetting the current main visit's arrival time to the engine time on every pass
            // keeps the trader from timing out.
            if (session.Flag("stayTrader") && Game.Trade.IsMainTraderInTheVillage())
                Game.Trade.GetCurrentMainVisit().arrivalTime = Game.State.engine.time;
            // Sets progress to complete on unfinished constructions whose goods are all delivered;
            // the game's own construction flow finishes them.
            if (session.Flag("instantBuild"))
                foreach (Building building in Game.Buildings.Constructions.Values.ToArray())
                    if (building && !building.IsFinished() && building.AllGoodsDelivered())
                        building.BuildingState.buildingProgress = 1;
        }
        /// <summary>
        /// Ignores calls that do not change the state; closing also drops any confirmation, starts
        /// input draining and releases locks.
        /// </summary>
        private void SetOpen(bool value)
        {
            if (open == value) return;
            open = value;
            if (!value)
            {
                confirmAction = null;
                EndInputCapture();
                ReleaseLocks();
            }
            else
            {
                BeginInputCapture();
                AcquireLocks();
            }
        }
        /// <summary>
        /// Takes the input and cancel locks, and a time lock only in a settlement with the pause
        /// option on and no time lock yet held. It records the speed and whether time was running,
        /// so release resumes only a game that was running.
        /// </summary>
        private void AcquireLocks()
        {
            // If the input service is unavailable the reference is cleared so the next call
            // retries.
            try { lockedInput ??= Game.Input; if (!lockedInput.HasLock(this)) lockedInput.LockInput(this); lockedInput.LockCancel(this); }
            catch { lockedInput = null; }
            if (Game.Ready && pauseMenu.Value && lockedTime == null)
            { lockedTime = Game.Time; menuResumeScale = lockedTime.Scale.Value; resumeTime = !lockedTime.IsPaused(); lockedTime.Lock(this); }
        }
        /// <summary>
        /// Release errors are ignored, and both references are always cleared so the next
        /// AcquireLocks starts fresh.
        /// </summary>
        private void ReleaseLocks()
        {
            try { lockedInput?.ReleaseInput(this); lockedInput?.ReleaseCancel(this); } catch { } finally { lockedInput = null; }
            try { lockedTime?.Release(this, resumeTime); } catch { } finally { lockedTime = null; }
        }
        /// <summary>
        /// Only one action can wait at a time; clicks while one is pending are ignored. With a
        /// confirmation, the stored closure queues the same action again without one.
        /// </summary>
        private void Queue(string name, Action action, string confirmation = null)
        {
            if (pending != null) return;
            if (confirmation != null) { confirmText = confirmation; confirmAction = () => Queue(name, action); return; }
            pendingName = name; pending = action; message = name + "：等待执行…";
        }

        /// <summary>
        /// Drops the menu's own locks first so its pause lock does not hold the speed, then checks
        /// that the change took effect; if another lock kept it, the error reaches the status line
        /// and Update retakes the locks next frame.
        /// </summary>
        private void ChangeSpeed(float value)
        {
            Game.Require();
            Game.Mark();
            ReleaseLocks();
            Game.Time.Change(value, false, false);
            if (Math.Abs(Game.Time.Scale.Value - value) > 0.001f)
                throw new InvalidOperationException("游戏仍有其他暂停锁，未修改速度。");
            if (open) AcquireLocks();
        }
        /// <summary>
        /// Releases locks, removes this plugin's patches, clears the static handle if it points
        /// here and destroys the font and theme textures.
        /// </summary>
        private void OnDestroy()
        {
            ReleaseLocks(); harmony?.UnpatchSelf();
            if (Live == this) Live = null;
            if (font) Destroy(font);
            DisposeTheme();
        }

        /// <summary>
        /// Cached wrap result for one WrappedLabel slot: the text and style it was wrapped for, the
        /// width used, and the resulting lines.
        /// </summary>
        private sealed class TextLayout
        {
            public string Text;
            public GUIStyle Style;
            public float Width;
            public string[] Lines;
        }
    }
}
