using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Xunit;

// The plug-in keeps static state, and Harmony patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoLegacy.Tests
{
    /// <summary>
    /// The host's part for the tests: one plug-in, sent Awake once for the whole run over a .cfg
    /// that already holds HealCost = 800; frames, months and a small save.
    /// </summary>
    internal static class Host
    {
        internal static readonly AutoLegacyPlugin Plugin;
        internal static readonly string LoadOutput;

        static Host()
        {
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "autolegacy-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Paths.ConfigPath);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Paths.ConfigPath, true);
            File.WriteAllText(CfgPath, "[3. Modules]\nHealCost = 800\n");
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Plugin = new AutoLegacyPlugin();
            Plugin.SendMessage("Awake");
            Console.SetOut(console);
            LoadOutput = output.ToString();
        }

        internal static string CfgPath { get { return Path.Combine(Paths.ConfigPath, "com.valrelor.autolegacy.cfg"); } }

        /// <summary>
        /// Slot "test" in year 1, month 11: 10000 coins, adult age 18, a sickness (id 3) and an
        /// injury (id 7), one married man. Aquarium mode on, the other settings at their defaults,
        /// HealCost as loaded; no log, no panels, the menu closed.
        /// </summary>
        internal static void Reset()
        {
            Mainload.CunDangIndex_now = "test";
            Mainload.Time_now = new List<int> { 1, 11 };
            Mainload.OldFenjie = new List<int> { 0, 18 };
            FormulaData.Coins = 10000;
            Mainload.AllMemberState = new List<List<string>> { new List<string> { "3", "重病" }, new List<string> { "7", "骨伤" } };
            Mainload.Member_now = new List<List<string>> { Man("Head", 40, "0", "Wife") };
            Mainload.Member_qu = new List<List<string>>();
            Mainload.Member_other = new List<List<List<string>>>();
            Mainload.Event_now = new List<List<string>>();
            Mainload.isTimeGoDay = true;
            Mainload.isShowPanel = false;

            AutoLegacyPlugin.ModEnabled.Value = true;
            AutoLegacyPlugin.Language.Value = Lang.VI;
            AutoLegacyPlugin.AquariumMode.Value = true;
            AutoLegacyPlugin.AutoHeal.Value = true;
            AutoLegacyPlugin.AutoMarry.Value = true;
            AutoLegacyPlugin.BridePrice.Value = 2000;
            AutoLegacyPlugin.Persona.Value = Personality.Balanced;
            AutoLegacyPlugin.SickStateIds.Value = "";
            AutoLegacyPlugin.HealTripped = AutoLegacyPlugin.MarryTripped = false;
            Set(typeof(AutoLegacyPlugin), null, "_healBreaker", 0);
            Set(typeof(AutoLegacyPlugin), null, "_marryBreaker", 0);
            Set(typeof(AutoLegacyPlugin), null, "_lastYearLogged", -1);
            Set(typeof(AutoLegacyPlugin), Plugin, "_showMenu", false);
            Set(typeof(AutoLegacyPlugin), Plugin, "_blockedSince", -1f);

            foreach (string file in Directory.GetFiles(Paths.ConfigPath, "AutoLegacy.Log.*.txt")) File.Delete(file);
            DLog.Entries.Clear();
            Set(typeof(DLog), null, "_slot", null);
            foreach (MonoBehaviour m in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                if (m != Plugin) UnityEngine.Object.Destroy(m);
            // Every timer of the keeper has run out.
            Time.unscaledTime += 100f;
        }

        private static void Set(Type type, object target, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// One frame, seconds of real time after the last: Update, then OnGUI, which takes the
        /// click.
        /// </summary>
        internal static void Frame(float seconds = 1f, string click = null, KeyCode key = KeyCode.None)
        {
            Time.unscaledTime += seconds;
            if (click != null) GUI.Clicks.Add(click.Trim());
            if (key != KeyCode.None) Input.KeysDown.Add(key);
            Plugin.SendMessage("Update");
            GUI.Drawn.Clear();
            Plugin.SendMessage("OnGUI");
            GUI.Clicks.Clear();
            Input.KeysDown.Clear();
        }

        internal static void Months(int count)
        {
            for (int i = 0; i < count; i++) MainUpdate.UpdateMonth();
        }

        internal static List<string> Man(string name, int age, string state = "0", string spouse = "null")
        {
            return Row(4, name + "|0|0|0|1|0|0|0|0|" + spouse, 6, age, state);
        }

        // A woman of another clan, or a spouse in Member_qu.
        internal static List<string> Woman(string name, int age, string state = "0", string spouse = "null")
        {
            return Row(2, name + "|0|0|0|0|0|0|0|0|" + spouse, 3, age, state);
        }

        private static List<string> Row(int infoField, string info, int ageField, int age, string state)
        {
            List<string> row = new List<string>(new string[22]);
            row[infoField] = info;
            row[ageField] = age.ToString();
            row[15] = state;
            return row;
        }
    }
}
