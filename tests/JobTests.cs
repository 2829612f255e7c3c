/*
 * Checks the plug-in one job at a time, driven the way the game and engine would drive it. Each
 * test starts with Host.Reset, because all tests share one plug-in and its static state. It then
 * changes the save data, runs monthly ticks with Months or frames with Frame, and asserts on
 * members, coins, drawn GUI lines, the .cfg file and the decision log.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace AutoLegacy.Tests
{
    // One test a job of ../shared/JOBS.md, driven as the host drives the plug-in.
    public class JobTests
    {
        [Fact]
        public void Load_BindsTheCfgAndHooksTheMonth()
        {
            Host.Reset();
            // LoadOutput was captured at Awake, before any Reset, so Aquarium reads False there
            // although Reset turns it on. The 800 cost comes from the .cfg that Host wrote first.
            Assert.Contains("Auto Legacy 0.1.0 loaded, 1/1 patch sets. F9 = menu. Aquarium=False", Host.LoadOutput);
            Mainload.Member_now[0][15] = "3";
            Host.Months(1);
            Assert.Equal("0", Mainload.Member_now[0][15]);
            Assert.Equal(10000 - 800, FormulaData.Coins);
        }

        [Fact]
        public void Menu_KeyOpensToggleSavesAndLogIsNewestFirst()
        {
            Host.Reset();
            // Adds 201 entries, e0 to e200, so the menu's 200 rows run from e200 down to e1 and
            // leave out e0.
            for (int i = 0; i <= 200; i++) DLog.Add("test", "e" + i);
            Host.Frame(key: KeyCode.F9);
            Assert.StartsWith("== Auto Legacy v0.1.0", GUI.Drawn[0]);
            List<string> rows = GUI.Drawn.Where(l => l.Contains("[test]")).ToList();
            Assert.Equal(200, rows.Count);
            Assert.EndsWith("  e200", rows[0]);
            Assert.EndsWith("  e1", rows[199]);

            // Clicks go by the translated label, because controls take a click by their drawn
            // text. The .cfg check works because each set Value rewrites the file.
            Host.Frame(click: Localizer.Translate("automarry"));
            Assert.False(AutoLegacyPlugin.AutoMarry.Value);
            Assert.Contains("AutoMarry = False", File.ReadAllText(Host.CfgPath));
            Host.Frame(click: Localizer.Translate("p_dyn"));
            Assert.Equal(Personality.Dynasty, AutoLegacyPlugin.Persona.Value);
            Assert.Equal(Localizer.Translate("persona") + Localizer.Translate("p_dyn"), DLog.Entries.Last().Text);
            Host.Frame(key: KeyCode.F9);
            Assert.Empty(GUI.Drawn);
        }

        [Fact]
        public void AquariumKeeper_ResumesTimeAndClosesAPanelBlockingOver3s()
        {
            Host.Reset();
            Mainload.isTimeGoDay = false;
            EventGInfoPanel panel = new EventGInfoPanel();
            Mainload.isShowPanel = true;
            Host.Frame();
            Assert.True(Mainload.isTimeGoDay);
            // The first frame resumed time. Three seconds later the panel is still open, and half
            // a second after that it is closed.
            Host.Frame(3f);
            Assert.True(panel.enabled);
            Host.Frame(0.5f);
            Assert.False(panel.enabled);
            Assert.False(Mainload.isShowPanel);
        }

        [Fact]
        public void AutoHeal_CuresBothPoolsAndPays()
        {
            Host.Reset();
            // A state with a time part such as 3@12 is cured like a bare id. The wife in Member_qu
            // is cured too, and each cure costs HealCost.
            Mainload.Member_now[0][15] = "3@12";
            Mainload.Member_qu.Add(Host.Woman("Wife", 38, "7"));
            Host.Months(1);
            Assert.Equal("0", Mainload.Member_now[0][15]);
            Assert.Equal("0", Mainload.Member_qu[0][15]);
            Assert.Equal(10000 - 2 * AutoLegacyPlugin.HealCost.Value, FormulaData.Coins);
        }

        [Fact]
        public void AutoMarry_YoungestEligibleWomanForASingleAdultMan()
        {
            Host.Reset();
            Mainload.Member_now.Add(Host.Man("Son", 20));
            // The head already has a spouse, so Son, aged 20 against an adult age of 18, is the
            // single man. Younger wins although she is listed second.
            Mainload.Member_other.Add(new List<List<string>> { Host.Woman("Older", 24), Host.Woman("Younger", 19) });
            Host.Months(1);
            Assert.Equal("Younger", AutoLegacyPlugin.Tok(Mainload.Member_qu.Single()[2], 0));
            Assert.Equal("Younger", AutoLegacyPlugin.Tok(Mainload.Member_now[1][4], 9));
            Assert.Equal(10000 - 2000, FormulaData.Coins);
        }

        [Fact]
        public void Census_InMonth1_OnceAYear()
        {
            Host.Reset();
            AutoLegacyPlugin.Language.Value = Lang.EN;
            // Two ticks from year 7 month 11 reach year 8 month 1 and log a census. Starting again
            // at year 7 month 12, the ticks reach year 8 month 1 and then month 2, with no second
            // census for year 8.
            Mainload.Time_now = new List<int> { 7, 11 };
            Host.Months(2);
            Mainload.Time_now = new List<int> { 7, 12 };
            Host.Months(2);
            Assert.Equal(new[] { "Year 8: 1 members, 0 spouses, 10000 coins, 0 events pending." },
                DLog.Entries.Where(e => e.Module == "census").Select(e => e.Text));
        }

        private static bool Throw() { throw new IOException("game failed"); }

        [Fact]
        public void ModuleBreaker_TwoFailuresSwitchOffAndTheToggleSwitchesOn()
        {
            Host.Reset();
            Mainload.Member_now[0][15] = "3";
            Harmony harmony = new Harmony("tests.breaker");
            // The prefix makes the game's state call throw. Two failing months trip the heal
            // breaker, and after unpatching, the third month still leaves the state at 3.
            harmony.Patch(AccessTools.Method(typeof(FormulaData), "MemberDataChangeForState"), new HarmonyMethod(typeof(JobTests), "Throw"));
            try
            {
                Host.Months(1);
                Assert.False(AutoLegacyPlugin.HealTripped);
                Host.Months(1);
                Assert.True(AutoLegacyPlugin.HealTripped);
            }
            finally { harmony.UnpatchAll("tests.breaker"); }
            Host.Months(1);
            Assert.Equal("3", Mainload.Member_now[0][15]);

            string toggle = Localizer.Translate("autoheal") + Localizer.Translate("tripped");
            Host.Frame(key: KeyCode.F9);
            // After two clicks on the toggle labelled with the tripped suffix, the trip is cleared
            // and the next month cures again.
            Host.Frame(click: toggle);
            Host.Frame(click: toggle);
            Assert.False(AutoLegacyPlugin.HealTripped);
            Host.Months(1);
            Assert.Equal("0", Mainload.Member_now[0][15]);
        }

        [Fact]
        public void DecisionLog_DatedAndKeptPerSaveSlot()
        {
            Host.Reset();
            Mainload.Time_now = new List<int> { 1, 5 };
            Mainload.CunDangIndex_now = "A";
            DLog.Add("test", "in A");
            Assert.Equal("Y1 M5", DLog.Entries.Single().Date);
            // Each slot has its own log file in the config folder. A tick after the slot changes
            // reloads Entries, so B starts empty and A's entry comes back.
            Assert.Contains("\tin A", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "AutoLegacy.Log.A.txt")));
            Mainload.CunDangIndex_now = "B";
            Host.Months(1);
            Assert.Empty(DLog.Entries);
            DLog.Add("test", "in B");
            Mainload.CunDangIndex_now = "A";
            Host.Months(1);
            Assert.Equal(new[] { "in A" }, DLog.Entries.Select(e => e.Text));
        }

        [Fact]
        public void Language_VietnameseByDefaultEnglishAfterTheButton()
        {
            Host.Reset();
            Mainload.isTimeGoDay = false;
            Host.Frame(key: KeyCode.F9);
            Assert.Contains(GUI.Drawn, l => l.Contains("BỂ CÁ (tự chơi hoàn toàn)"));
            Host.Frame(click: "EN");
            Mainload.isTimeGoDay = false;
            // Time is stopped again, so the second resume is logged in English. The first entry
            // stays in Vietnamese.
            Host.Frame(5f);
            Assert.Contains(GUI.Drawn, l => l.Contains("AQUARIUM (full auto)"));
            Assert.Equal(new[] { "Đã mở lại dòng thời gian.", "Resumed game time." }, DLog.Entries.Select(e => e.Text));
        }

        [Fact]
        public void MasterSwitch_OffDoesNothing()
        {
            Host.Reset();
            AutoLegacyPlugin.ModEnabled.Value = false;
            Mainload.Member_now[0][15] = "3";
            Mainload.Member_now.Add(Host.Man("Son", 20));
            Mainload.Member_other.Add(new List<List<string>> { Host.Woman("Bride", 19) });
            Mainload.isTimeGoDay = false;
            Host.Months(1);
            Host.Frame(5f);
            Assert.Equal("3", Mainload.Member_now[0][15]);
            Assert.Empty(Mainload.Member_qu);
            Assert.False(Mainload.isTimeGoDay);
            Assert.Empty(DLog.Entries);
        }
    }
}
