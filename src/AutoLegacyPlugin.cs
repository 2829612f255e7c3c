/*
 * Runs a clan-management game on its own as a BepInEx plugin. Awake binds the config entries and
 * applies the Harmony patch class. While Aquarium mode is on, Update keeps game time running and
 * tries to close panels that block it. OnMonthTick is called after each in-game month and runs
 * heal, then marry, then census. Each step reads the game's Mainload rows through RowField, Tok
 * and ParseInt and reports through DLog, and repeated failures trip a per-module breaker that only
 * the menu toggles reset.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace AutoLegacy
{
    /// <summary>
    /// Localizer returns the second string of each pair for VI and the first for EN.
    /// </summary>
    public enum Lang { EN, VI }
    /// <summary>
    /// DrawWindow casts the toolbar index straight to this enum, so this order must match the order
    /// of the four toolbar labels.
    /// </summary>
    public enum Personality { Balanced, Official, Merchant, Dynasty }

    [BepInPlugin(GUID, NAME, VERSION)]
    public class AutoLegacyPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.valrelor.autolegacy";
        public const string NAME = "Auto Legacy";
        public const string VERSION = "0.1.0";

        /// <summary>
        /// Set in Awake; static code checks Log for null because it can run before Awake.
        /// </summary>
        internal static AutoLegacyPlugin Instance;
        internal static ManualLogSource Log;

        // -- config --
        internal static ConfigEntry<bool> ModEnabled;
        internal static ConfigEntry<KeyCode> MenuKey;
        internal static ConfigEntry<Lang> Language;
        internal static ConfigEntry<bool> AquariumMode;
        internal static ConfigEntry<bool> AutoHeal;
        internal static ConfigEntry<int> HealCost;
        internal static ConfigEntry<bool> AutoMarry;
        internal static ConfigEntry<int> BridePrice;
        internal static ConfigEntry<Personality> Persona;
        /// <summary>
        /// When this is non-empty, IsSickState uses only this list and skips the name-based check.
        /// </summary>
        internal static ConfigEntry<string> SickStateIds;
        internal static ConfigEntry<bool> VerboseLog;

        /// <summary>
        /// Toggled by the menu key even while the mod is disabled.
        /// </summary>
        private bool _showMenu;
        private Vector2 _scroll;
        private Rect _win = new Rect(40, 40, 760, 620);
        private GUIStyle _row, _head, _small;
        private float _nextClearTry;
        /// <summary>
        /// -1 means no panel is blocking right now; otherwise it holds the unscaledTime when the
        /// current block was first seen.
        /// </summary>
        private float _blockedSince = -1f;
        /// <summary>
        /// These three fields are unscaledTime deadlines that start at 0, so the first check of
        /// each fires at once.
        /// </summary>
        private float _nextKeepAlive;
        private float _nextUnknownDump;

        /// <summary>
        /// Counts month ticks this session, only after the enabled and loaded checks pass.
        /// </summary>
        internal static int MonthsSeen;

        // Consecutive module failures: after two throws the module switches
        // itself off for the session so a game update can't spam errors forever.
        private static int _healBreaker, _marryBreaker;
        /// <summary>
        /// OnMonthTick skips a tripped module; only switching it back on in the menu clears the
        /// flag and its counter.
        /// </summary>
        internal static bool HealTripped, MarryTripped;

        void Awake()
        {
            Instance = this;
            Log = Logger;

            ModEnabled = Config.Bind("1. General", "Enabled", true, "Master switch.");
            MenuKey = Config.Bind("1. General", "MenuKey", KeyCode.F9,
                "Opens the Auto Legacy window (decision log + toggles).");
            Language = Config.Bind("1. General", "Language", Lang.VI, "Menu language: EN or VI.");

            AquariumMode = Config.Bind("2. Aquarium", "AquariumMode", false,
                "FULL AUTO ('fish tank'): keeps game time running, auto-answers/dismisses blocking popups, and runs every enabled auto module. Turn on, load a save, watch your clan live its life.");

            AutoHeal = Config.Bind("3. Modules", "AutoHeal", true,
                "Cure sick family members automatically each month (pays HealCost per treatment).");
            HealCost = Config.Bind("3. Modules", "HealCost", 500,
                new ConfigDescription("Coins paid per automatic treatment.", new AcceptableValueRange<int>(0, 100000)));

            AutoMarry = Config.Bind("3. Modules", "AutoMarry", true,
                "Find brides for single adult men of your family automatically (pays BridePrice as betrothal gift).");
            BridePrice = Config.Bind("3. Modules", "BridePrice", 2000,
                new ConfigDescription("Coins paid as bride price per automatic marriage.", new AcceptableValueRange<int>(0, 1000000)));

            Persona = Config.Bind("2. Aquarium", "Personality", Personality.Balanced,
                "Bot direction: Balanced (survive + steady growth), Official (career focus), Merchant (money focus), Dynasty (as many descendants as possible - pairs well with Pregnancy Mods).");

            SickStateIds = Config.Bind("3. Modules", "SickStateIds", "",
                "Advanced: comma-separated state IDs to treat as 'sick'. Empty = auto-detect from the game's own state table (names containing sick/injury CJK characters).");

            VerboseLog = Config.Bind("4. Debug", "VerboseLog", false, "Log extra diagnostics into the decision log.");

            // A failed patch is logged, not rethrown, so the plugin and its menu still load
            // without the monthly tick.
            int patched = 0;
            var harmony = new Harmony(GUID);
            try { harmony.PatchAll(typeof(Patch_UpdateMonth)); patched++; }
            catch (Exception e) { Log.LogError("Patch UpdateMonth failed - game version may have changed: " + e.Message); }

            Log.LogInfo(NAME + " " + VERSION + " loaded, " + patched + "/1 patch sets. " +
                        MenuKey.Value + " = menu. Aquarium=" + AquariumMode.Value);
        }

        // True once a real save has been loaded into the game's runtime data.
        internal static bool GameLoaded()
        {
            // A non-empty Member_now counts as a loaded save; any exception while reading it
            // counts as not loaded.
            try { return Mainload.Member_now != null && Mainload.Member_now.Count > 0; }
            catch { return false; }
        }

        // ---------- per-frame: menu key + aquarium keeper (never pauses the game) ----------

        void Update()
        {
            if (Input.GetKeyDown(MenuKey.Value)) _showMenu = !_showMenu;

            // Resetting the block timer here means that after Aquarium or a save comes back, the 3
            // s grace period starts over.
            if (!ModEnabled.Value || !AquariumMode.Value || !GameLoaded())
            {
                _blockedSince = -1f;
                return;
            }
            try
            {
                // Never freeze time.
                if (Time.unscaledTime >= _nextKeepAlive)
                {
                    // Checking every 4 s lets the keeper turn isTimeGoDay back on soon after the
                    // game clears it, without doing so every frame.
                    _nextKeepAlive = Time.unscaledTime + 4f;
                    if (!Mainload.isTimeGoDay)
                    {
                        Mainload.isTimeGoDay = true;
                        DLog.Add("aquarium", Localizer.Translate("resumed_time"));
                    }
                }

                if (Mainload.isShowPanel)
                {
                    // Example: if a panel opens at t=10, _nextClearTry is already due, so the
                    // first close attempt happens on the first frame after t=13, then about every
                    // 2 s (15, 17, ...) until isShowPanel turns false.
                    if (_blockedSince < 0) _blockedSince = Time.unscaledTime;
                    // A panel that has blocked for 3 s gets a close attempt every 2 s.
                    if (Time.unscaledTime - _blockedSince > 3f && Time.unscaledTime >= _nextClearTry)
                    {
                        _nextClearTry = Time.unscaledTime + 2f;
                        TryClearScreen();
                    }
                }
                else _blockedSince = -1f;
            }
            catch (Exception e)
            {
                if (VerboseLog.Value && Log != null) Log.LogWarning("aquarium keeper: " + e.Message);
            }
        }

        private void TryClearScreen()
        {
            MonoBehaviour[] all;
            // If the scene search throws, this attempt is dropped; the next one comes 2 s later.
            try { all = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(); }
            catch { return; }

            MonoBehaviour cand = null;
            string candKind = null;
            List<string> unknown = new List<string>();

            // The candidate is chosen by priority. An EventTipInfoPanel wins at once and ends the
            // scan. A type whose name starts with EventGInfoPanel and is longer replaces any
            // earlier candidate. The plain EventGInfoPanel is taken only over nothing or a big
            // panel. BigEventPanel is taken only when nothing is chosen yet. Other active types
            // whose names end in "Panel" and are longer than five characters are collected for the
            // unknown report, and so is a plain EventGInfoPanel or BigEventPanel that loses to an
            // existing candidate.
            foreach (MonoBehaviour m in all)
            {
                if (m == null || !m.isActiveAndEnabled) continue;
                string t = m.GetType().Name;
                if (t.StartsWith("EventTipInfoPanel"))      { cand = m; candKind = "tip"; break; }
                if (t.StartsWith("EventGInfoPanel") && t.Length > "EventGInfoPanel".Length) { cand = m; candKind = "event"; continue; }
                if (t == "EventGInfoPanel" && (cand == null || candKind == "big")) { cand = m; candKind = "event"; continue; }
                if (t == "BigEventPanel" && cand == null)   { cand = m; candKind = "big"; continue; }
                if (t.EndsWith("Panel") && t.Length > 5) unknown.Add(t);
            }

            if (cand != null)
            {
                // The buttons are tried in this order and the first one that can be invoked stops
                // the chain, so a panel with a close button is never confirmed or cancelled.
                if (Invoke(cand, "CloseBT") || Invoke(cand, "SureBT") || Invoke(cand, "CancelBT"))
                {
                    DLog.Add("aquarium", Localizer.Format("closed_panel", cand.GetType().Name)
                        + (candKind == "event" ? " " + Localizer.Translate("event_kept") : ""));
                    // A successful close skips the unknown-panel report for this attempt.
                    return;
                }
            }
            // The unknown list is logged at most once every 30 s and sorted, so repeated entries
            // for the same screen read the same.
            if (unknown.Count > 0 && Time.unscaledTime >= _nextUnknownDump)
            {
                _nextUnknownDump = Time.unscaledTime + 30f;
                unknown.Sort();
                DLog.Add("aquarium", Localizer.Translate("unknown_panel") + string.Join(", ", unknown.ToArray()));
            }
        }

        private static bool Invoke(object obj, string method)
        {
            try
            {
                System.Reflection.MethodInfo mi = obj.GetType().GetMethod(method,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // Only a parameterless instance method, public or not, is called; a missing
                // method, one with parameters, or one that throws all return false, so the caller
                // moves to the next button.
                if (mi == null || mi.GetParameters().Length != 0) return false;
                mi.Invoke(obj, null);
                return true;
            }
            catch { return false; }
        }

        // ---------- monthly tick ----------

        internal static void OnMonthTick()
        {
            // ModEnabled is null if the patch fires before Awake has bound the config.
            if (ModEnabled == null || !ModEnabled.Value) return;
            if (!GameLoaded()) return;
            MonthsSeen++;
            // The slot is synced before any module logs, so this month's entries go into the
            // current save's log file.
            DLog.SyncSlot();
            // Healing runs whenever AutoHeal is on, but marrying also needs Aquarium mode.
            try { if (AutoHeal.Value && !HealTripped) HealTick(); }
            catch (Exception e) { Breaker(ref _healBreaker, ref HealTripped, "heal", e); }
            try { if (AquariumMode.Value && AutoMarry.Value && !MarryTripped) MarryTick(); }
            catch (Exception e) { Breaker(ref _marryBreaker, ref MarryTripped, "marry", e); }
            // Census errors are swallowed and never count toward a breaker.
            try { CensusTick(); }
            catch { }
        }

        private static void Breaker(ref int counter, ref bool tripped, string module, Exception e)
        {
            // The counter is reset only by a successful heal or marriage or by re-enabling the
            // module in the menu. Two failures in a row trip it, and so do two failures separated
            // by ticks that changed nothing.
            counter++;
            if (Log != null) Log.LogWarning("AutoLegacy " + module + ": " + e.Message);
            if (counter >= 2)
            {
                tripped = true;
                DLog.Add(module, Localizer.Format("module_off", module));
            }
        }

        // Every Mainload row field may be "|"-joined.
        internal static string RowField(List<string> row, int i)
        {
            // A null row, an out-of-range index or a null cell all give "", so callers never need
            // their own bounds checks.
            return (row != null && i >= 0 && i < row.Count) ? (row[i] ?? "") : "";
        }

        internal static string Tok(string s, int i)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Example: Tok("Li|3|x", 1) gives "3"; Tok("Li", 2) gives "".
            string[] a = s.Split('|');
            return (i >= 0 && i < a.Length) ? a[i] : "";
        }

        internal static int ParseInt(string s, int fb)
        {
            int v;
            return int.TryParse(s, out v) ? v : fb;
        }

        // Adult age = OldFenjie[1]; falls back to 18.
        internal static int AdultAge()
        {
            // Index 1 of OldFenjie is read as the adult age; 18 is used if the list is missing,
            // too short or throws.
            try { if (Mainload.OldFenjie != null && Mainload.OldFenjie.Count > 1) return Mainload.OldFenjie[1]; }
            catch { }
            return 18;
        }

        // state is a single id or "id@time".
        internal static int StateIdOf(List<string> row)
        {
            // Example: "12@5" gives 12, "7" gives 7, and an empty or non-numeric field gives 0,
            // which means no state.
            string s = RowField(row, 15);
            if (s.Length == 0) return 0;
            int at = s.IndexOf('@');
            return ParseInt(at >= 0 ? s.Substring(0, at) : s, 0);
        }

        internal static string StateName(int id)
        {
            try
            {
                // Linear search of the game's state table for the row whose first column is the id
                // as text; its second column is the name.
                List<List<string>> tab = Mainload.AllMemberState;
                if (tab != null)
                    for (int i = 0; i < tab.Count; i++)
                        if (tab[i] != null && tab[i].Count > 1 && RowField(tab[i], 0) == id.ToString())
                            return tab[i][1];
            }
            catch { }
            // An id with no row is shown as "#" plus the id, so log messages still show something.
            return "#" + id;
        }

        internal static bool IsSickState(int id)
        {
            // Ids of 0 or below mean no state and are never sick.
            if (id <= 0) return false;
            string hint = SickStateIds != null ? SickStateIds.Value : "";
            if (!string.IsNullOrEmpty(hint))
            {
                // Example: with "3, 7", ids 3 and 7 are sick and every other id is not, whatever
                // its name; tokens that don't parse become -1 and never match.
                foreach (string tok in hint.Split(','))
                    if (ParseInt(tok.Trim(), -1) == id) return true;
                return false;
            }
            string name = StateName(id);
            // Otherwise a state counts as sick if its name contains any of the four listed
            // characters.
            foreach (char ch in name)
                if (ch == '病' || ch == '伤' || ch == '疾' || ch == '毒') return true;
            return false;
        }

        internal static void HealTick()
        {
            // Member_now rows are passed as class 0 and Member_qu rows as class 1; the class also
            // picks which field holds the name.
            HealPool(Mainload.Member_now, 0);
            HealPool(Mainload.Member_qu, 1);
        }

        private static void HealPool(List<List<string>> pool, int cls)
        {
            if (pool == null) return;
            // The name is the first "|" token of field 4 for class 0 rows and of field 2 for class
            // 1 rows.
            int nameField = cls == 0 ? 4 : 2;
            for (int i = 0; i < pool.Count; i++)
            {
                List<string> row = pool[i];
                int st = StateIdOf(row);
                if (!IsSickState(st)) continue;
                string who = Tok(RowField(row, nameField), 0);
                string what = StateName(st);
                try
                {
                    // The game's own state-change call is given the pool class and row index i, so
                    // i must still point at this row when the call runs.
                    FormulaData.MemberDataChangeForState(0, 1, -1, cls, i);
                    // Success is judged by re-reading the row's state; if it hasn't changed,
                    // nothing is paid and the breaker is left as it is.
                    if (StateIdOf(row) == st) { DLog.Add("heal", Localizer.Format("heal_fail", who)); continue; }
                    // A HealCost of 0 heals for free and skips the coin call.
                    if (HealCost.Value > 0) FormulaData.ChangeCoins(-HealCost.Value);
                    // A successful heal resets the consecutive-failure count.
                    _healBreaker = 0;
                    DLog.Add("heal", Localizer.Format("healed", who, what, HealCost.Value));
                }
                catch (Exception e) { Breaker(ref _healBreaker, ref HealTripped, "heal", e); break; }
            }
        }

        internal static bool IsSingle(List<string> row, int infoField)
        {
            // Token 9 of the info field is read as the spouse; "", "null" or "0" mean single.
            string spouse = Tok(RowField(row, infoField), 9);
            return spouse == "" || spouse == "null" || spouse == "0";
        }

        // One plan per single adult man of the family: the youngest single woman in
        // Member_other aged between adult age and adult age + 12.
        internal static List<object[]> BuildMarriagePlans(int maxCount)
        {
            List<object[]> plans = new List<object[]>();
            List<List<string>> men = Mainload.Member_now;
            List<List<List<string>>> others = Mainload.Member_other;
            if (men == null || others == null) return plans;
            int age = AdultAge();
            // Holds "list|position" keys of women already given to a man in this call, so two
            // plans never share a bride.
            HashSet<string> taken = new HashSet<string>();

            for (int i = 0; i < men.Count && plans.Count < maxCount; i++)
            {
                List<string> m = men[i];
                // A man qualifies only if token 4 of field 4 is "1", his field 6 age is at least
                // the adult age, he is single and he has no state (state id 0).
                if (Tok(RowField(m, 4), 4) != "1") continue;
                int mAge = ParseInt(RowField(m, 6), 0);
                if (mAge < age) continue;
                if (!IsSingle(m, 4)) continue;
                if (StateIdOf(m) != 0) continue;

                int bestL = -1, bestP = -1, bestAge = int.MaxValue;
                string bestName = "";
                for (int l = 0; l < others.Count; l++)
                {
                    List<List<string>> pl = others[l];
                    if (pl == null) continue;
                    for (int w = 0; w < pl.Count; w++)
                    {
                        List<string> c = pl[w];
                        // A woman qualifies only if token 4 of field 2 is "0", field 21 is not
                        // "3", she is single and her field 3 age is in range.
                        if (Tok(RowField(c, 2), 4) != "0") continue;
                        if (RowField(c, 21) == "3") continue;
                        if (!IsSingle(c, 2)) continue;
                        int cAge = ParseInt(RowField(c, 3), -1);
                        // The range includes both ends. Example: with an adult age of 18, ages 18
                        // to 30 pass, and an age that doesn't parse becomes -1 and fails.
                        if (cAge < age || cAge > age + 12) continue;
                        string key = l + "|" + w;
                        if (taken.Contains(key)) continue;
                        // The strict less-than keeps the first woman found among those of equal
                        // youngest age.
                        if (cAge < bestAge) { bestAge = cAge; bestL = l; bestP = w; bestName = Tok(RowField(c, 2), 0); }
                    }
                }
                // A man with no match is skipped and doesn't use up one of the maxCount plans.
                if (bestL < 0) continue;
                taken.Add(bestL + "|" + bestP);
                // Plan layout, read by index in MarryTick: man's index in Member_now, his name,
                // wife's list index in Member_other, her position in that list, her name, her age.
                plans.Add(new object[]{ i, Tok(RowField(m, 4), 0), bestL, bestP, bestName, bestAge });
            }
            return plans;
        }

        internal static void MarryTick()
        {
            // Dynasty allows two marriages per month; every other personality allows one.
            int cap = Persona.Value == Personality.Dynasty ? 2 : 1;
            foreach (object[] pl in BuildMarriagePlans(cap))
            {
                int mi = (int)pl[0];
                string who = (string)pl[1];
                int wl = (int)pl[2], wp = (int)pl[3];
                string wifeName = (string)pl[4];
                // The game call returns nothing, so success is judged by whether Member_qu gained
                // a row.
                int before = Mainload.Member_qu != null ? Mainload.Member_qu.Count : 0;
                FormulaData.MemberMarry_act(-1, mi, wl, wp, 0, "null", BridePrice.Value, false);
                int after = Mainload.Member_qu != null ? Mainload.Member_qu.Count : 0;
                if (after > before)
                {
                    _marryBreaker = 0;
                    DLog.Add("marry", Localizer.Format("married", who, wifeName, BridePrice.Value));
                }
                else
                {
                    DLog.Add("marry", Localizer.Format("marry_fail", who, wifeName));
                    // A marriage that didn't complete counts as a breaker failure without an
                    // exception being thrown, and the remaining plans are left for later months.
                    Breaker(ref _marryBreaker, ref MarryTripped, "marry", new Exception("no wife row appeared"));
                    break;
                }
            }
        }

        // ---------- census: "how my family is doing", once a year ----------
        private static int _lastYearLogged = -1;

        internal static void CensusTick()
        {
            try
            {
                List<int> t = Mainload.Time_now;
                if (t == null || t.Count < 2) return;
                int year = t[0];
                // Logs only on a tick where the month field is 1, and only once per year value,
                // even if more than one tick lands in that month.
                if (year == _lastYearLogged || t[1] != 1) return;
                _lastYearLogged = year;
                int males = Mainload.Member_now != null ? Mainload.Member_now.Count : 0;
                int wives = Mainload.Member_qu != null ? Mainload.Member_qu.Count : 0;
                int events = Mainload.Event_now != null ? Mainload.Event_now.Count : 0;
                long coins = 0;
                // If reading coins throws, the census still logs, with 0 coins.
                try { coins = FormulaData.GetCoinsNum(); } catch { }
                DLog.Add("census", Localizer.Format("census", year, males, wives, coins, events));
            }
            catch { }
        }

        // ---------- menu ----------

        void OnGUI()
        {
            // The styles are built inside OnGUI because GUI.skin can only be read there; they are
            // built once, even while the menu is hidden.
            if (_row == null)
            {
                _row = new GUIStyle(GUI.skin.label) { fontSize = 13, alignment = TextAnchor.MiddleLeft, wordWrap = true };
                _head = new GUIStyle(GUI.skin.label) { fontSize = 15, fontStyle = FontStyle.Bold };
                _small = new GUIStyle(GUI.skin.label) { fontSize = 11 };
            }
            if (!_showMenu) return;
            // GUI.Window returns the dragged rectangle, so storing it back is what keeps the
            // window where the user moved it.
            _win = GUI.Window(1096111172, _win, DrawWindow, NAME + " v" + VERSION + "  (" + MenuKey.Value + ")");
        }

        private void DrawWindow(int id)
        {
            GUILayout.BeginVertical(GUI.skin.box);

            GUILayout.BeginHorizontal();
            bool aq = GUILayout.Toggle(AquariumMode.Value, Localizer.Translate("aquarium"));
            // Toggles write straight to the config entries, so the monthly tick and Update pick up
            // the change on their next run.
            if (aq != AquariumMode.Value) { AquariumMode.Value = aq; DLog.Add("aquarium", aq ? Localizer.Translate("aq_on") : Localizer.Translate("aq_off")); }
            GUILayout.FlexibleSpace();
            bool ah = GUILayout.Toggle(AutoHeal.Value, Localizer.Translate("autoheal") + (HealTripped ? Localizer.Translate("tripped") : ""));
            // Switching a module back on also clears its tripped flag and failure count, giving it
            // a fresh start.
            if (ah != AutoHeal.Value) { AutoHeal.Value = ah; if (ah) { HealTripped = false; _healBreaker = 0; } }
            GUILayout.FlexibleSpace();
            bool am = GUILayout.Toggle(AutoMarry.Value, Localizer.Translate("automarry") + (MarryTripped ? Localizer.Translate("tripped") : ""));
            if (am != AutoMarry.Value) { AutoMarry.Value = am; if (am) { MarryTripped = false; _marryBreaker = 0; } }
            GUILayout.FlexibleSpace();
            // The button shows the language it switches to.
            if (GUILayout.Button(Language.Value == Lang.VI ? "EN" : "VI", GUILayout.Width(40)))
                Language.Value = Language.Value == Lang.VI ? Lang.EN : Lang.VI;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label(Localizer.Translate("persona"), GUILayout.Width(110));
            int pe = (int)Persona.Value;
            int pn = GUILayout.Toolbar(pe, new[] { Localizer.Translate("p_bal"), Localizer.Translate("p_off"), Localizer.Translate("p_mer"), Localizer.Translate("p_dyn") }, GUILayout.Width(430));
            // The toolbar index is cast to Personality, relying on the label order matching the
            // enum order.
            if (pn != pe) { Persona.Value = (Personality)pn; DLog.Add("aquarium", Localizer.Translate("persona") + Localizer.PersonaName(Persona.Value)); }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Label(Localizer.Translate("hint"), _small);
            GUILayout.EndVertical();


            GUILayout.Label(Localizer.Format("log_head", DLog.Entries.Count), _head);
            _scroll = GUILayout.BeginScrollView(_scroll);
            List<DEntry> entries = DLog.Entries;
            if (entries.Count == 0) GUILayout.Label(Localizer.Translate("log_empty"), _row);
            // Newest entries come first, with at most the 200 most recent of the 400 DLog keeps.
            for (int i = entries.Count - 1; i >= 0 && i >= entries.Count - 200; i--)
            {
                DEntry e = entries[i];
                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label(e.Date, _small, GUILayout.Width(74));
                GUILayout.Label("[" + e.Module + "]", _small, GUILayout.Width(76));
                GUILayout.Label(e.Text, _row);
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView();

            // Only the top 24 px strip drags the window, so clicks on the controls below still
            // reach them.
            GUI.DragWindow(new Rect(0, 0, 10000, 24));
        }
    }
}
