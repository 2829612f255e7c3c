/*
 * Xunit tests that drive the plugin through Host, which resets game state and advances months and
 * frames, and then check coins, member rows, the marriage queue and DLog entries. Each test begins
 * with Host.Reset so config values, member lists and the log set by an earlier test do not carry
 * over. SkipGameCall makes a FormulaData method do nothing, and every test that uses it unpatches
 * in a finally so later tests see the real call. Three small panel classes serve as fixtures for
 * the panel-closing test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace AutoLegacy.Tests
{
    /// <summary>
    /// A BlockingPanel subclass whose type name extends EventGInfoPanel; the order test expects it
    /// closed before the plain EventGInfoPanel.
    /// </summary>
    public class EventGInfoPanelWar : BlockingPanel { }
    /// <summary>
    /// A panel type the keeper has no rule for, so the test only looks for its name in the log.
    /// </summary>
    public class MysteryPanel : MonoBehaviour { }

    /// <summary>
    /// Not a BlockingPanel: its only closing code is the private SureBT, which disables the panel
    /// and clears Mainload.isShowPanel.
    /// </summary>
    public class EventGInfoPanelSureOnly : MonoBehaviour
    {
        private void SureBT()
        {
            enabled = false;
            Mainload.isShowPanel = false;
        }
    }

    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests
    {
        /// <summary>
        /// Used as a Harmony prefix; returning false makes Harmony skip the patched original.
        /// </summary>
        private static bool Skip() { return false; }

        /// <summary>
        /// Callers pass the id tests.skip to UnpatchAll, and must do so in a finally or the skip
        /// leaks into later tests.
        /// </summary>
        private static Harmony SkipGameCall(string method)
        {
            Harmony harmony = new Harmony("tests.skip");
            harmony.Patch(AccessTools.Method(typeof(FormulaData), method), new HarmonyMethod(typeof(RuleTests), "Skip"));
            return harmony;
        }

        [Fact]
        public void IsSickState_ByNameOrByTheConfiguredIds()
        {
            Host.Reset();
            // Each state id is its 1-based position as a string, so id 1 is the first name and id
            // 5 the last; id 0 matches no row.
            Mainload.AllMemberState = new[] { "重病", "伤", "疾", "中毒", "健康" }
                .Select((name, i) => new List<string> { (i + 1).ToString(), name }).ToList();
            Assert.Equal(new[] { true, true, true, true, false, false },
                new[] { 1, 2, 3, 4, 5, 0 }.Select(AutoLegacyPlugin.IsSickState));
            // The id is read from the part before @, so "4@12" gives 4.
            Assert.Equal(4, AutoLegacyPlugin.StateIdOf(Host.Man("A", 20, "4@12")));
            // Once SickStateIds is set, only the listed ids count: 12 and 30 become sick, while 1,
            // sick by name before, no longer is, and the entry x does not stop the others from
            // parsing.
            AutoLegacyPlugin.SickStateIds.Value = "12, x, 30";
            Assert.Equal(new[] { true, true, false },
                new[] { 12, 30, 1 }.Select(AutoLegacyPlugin.IsSickState));
        }

        [Fact]
        public void Heal_ChargesOnlyForAChangedStateAndNothingAtCost0()
        {
            Host.Reset();
            // Field 15 holds the member's state; 3 gives the monthly heal something to do.
            Mainload.Member_now[0][15] = "3";
            // With the state change skipped the state stays 3, so no coins are taken and one
            // heal_fail entry naming Head is logged.
            Harmony harmony = SkipGameCall("MemberDataChangeForState");
            try { Host.Months(1); }
            finally { harmony.UnpatchAll("tests.skip"); }
            Assert.Equal(10000, FormulaData.Coins);
            Assert.Equal(Localizer.Format("heal_fail", "Head"), DLog.Entries.Single().Text);

            int cost = AutoLegacyPlugin.HealCost.Value;
            // At cost 0 the heal still runs: the state returns to 0 and the coins stay at 10000.
            AutoLegacyPlugin.HealCost.Value = 0;
            try { Host.Months(1); }
            finally { AutoLegacyPlugin.HealCost.Value = cost; }
            Assert.Equal("0", Mainload.Member_now[0][15]);
            Assert.Equal(10000, FormulaData.Coins);
        }

        [Fact]
        public void MarriagePlans_OnlyEligiblePairsAndNoBrideTwice()
        {
            Host.Reset();
            // Grooms A (index 0) and B (index 3) qualify; Sick, Married (spouse field set) and Boy
            // (17) are left out.
            Mainload.Member_now = new List<List<string>>
            {
                Host.Man("A", 20), Host.Man("Sick", 25, "3"), Host.Man("Married", 30, "0", "W"),
                Host.Man("B", 22), Host.Man("Boy", 17)
            };
            List<string> promised = Host.Woman("Promised", 18);
            // A non-default field 21 keeps this woman out of the plans.
            promised[21] = "3";
            // Brides come in two groups; Young (17), Old (31), the one with field 21 set and Wed
            // are excluded, leaving W20 and W30.
            Mainload.Member_other = new List<List<List<string>>>
            {
                new List<List<string>> { Host.Woman("Young", 17), Host.Woman("Old", 31), promised, Host.Woman("W20", 20) },
                new List<List<string>> { Host.Woman("Wed", 18, "0", "X"), Host.Woman("W30", 30) }
            };
            // Element 0 of a plan is the groom's index and element 4 the bride's name, so A gets
            // W20 and B gets W30, each bride once.
            Assert.Equal(new[] { "0 W20", "3 W30" },
                AutoLegacyPlugin.BuildMarriagePlans(5).Select(p => p[0] + " " + p[4]));
        }

        /// <summary>
        /// Lays out two eligible grooms and two brides and empties the queue, so each run counts
        /// what one month queues.
        /// </summary>
        private static void TwoGrooms()
        {
            Mainload.Member_qu.Clear();
            Mainload.Member_now = new List<List<string>> { Host.Man("A", 20), Host.Man("B", 22) };
            Mainload.Member_other = new List<List<List<string>>> { new List<List<string>> { Host.Woman("W1", 19), Host.Woman("W2", 20) } };
        }

        [Fact]
        public void MarryTick_OneAMonthTwoForDynastyNoneWithoutAquarium()
        {
            Host.Reset();
            TwoGrooms();
            Host.Months(1);
            Assert.Single(Mainload.Member_qu);

            TwoGrooms();
            AutoLegacyPlugin.Persona.Value = Personality.Dynasty;
            Host.Months(1);
            Assert.Equal(2, Mainload.Member_qu.Count);

            TwoGrooms();
            // Persona is still Dynasty here, yet nothing is queued; the heal still runs and clears
            // state 3.
            AutoLegacyPlugin.AquariumMode.Value = false;
            Mainload.Member_now[0][15] = "3";
            Host.Months(1);
            Assert.Empty(Mainload.Member_qu);
            Assert.Equal("0", Mainload.Member_now[0][15]);
        }

        [Fact]
        public void MarryTick_AFailureStopsTheMonthAndCountsTowardTheBreaker()
        {
            Host.Reset();
            TwoGrooms();
            AutoLegacyPlugin.Persona.Value = Personality.Dynasty;
            // The first skipped marriage logs one marry entry and ends the month's attempts, and a
            // second failed month trips the breaker.
            Harmony harmony = SkipGameCall("MemberMarry_act");
            try
            {
                Host.Months(1);
                Assert.Single(DLog.Entries, e => e.Module == "marry");
                Assert.False(AutoLegacyPlugin.MarryTripped);
                Host.Months(1);
                Assert.True(AutoLegacyPlugin.MarryTripped);
            }
            finally { harmony.UnpatchAll("tests.skip"); }
            Assert.Equal(10000, FormulaData.Coins);
        }

        // The panel blocks long enough for one close attempt.
        private static void Block()
        {
            Mainload.isShowPanel = true;
            Host.Frame();
            Host.Frame(3.5f);
        }

        [Fact]
        public void Keeper_ClosesPanelsInOrderAndListsUnknownOnesEvery30s()
        {
            Host.Reset();
            BigEventPanel big = new BigEventPanel();
            EventGInfoPanel plain = new EventGInfoPanel();
            EventGInfoPanelWar war = new EventGInfoPanelWar();
            EventTipInfoPanel tip = new EventTipInfoPanel();
            List<bool> open = new List<bool>();
            // One panel closes per Block, in the order tip, the subclass, plain, then big.
            foreach (BlockingPanel panel in new BlockingPanel[] { tip, war, plain, big })
            {
                Block();
                Assert.False(panel.enabled);
                open.Add(big.enabled);
            }
            // The big event stays open while any event panel is left, even one found after it.
            Assert.Equal(new[] { true, true, true, false }, open);

            EventGInfoPanelSureOnly sure = new EventGInfoPanelSureOnly();
            Block();
            Assert.False(sure.enabled);

            new MysteryPanel();
            // After frames of 3.5, 2.5 and 30 seconds the unknown panel has been listed exactly
            // twice.
            Block();
            Host.Frame(2.5f);
            Host.Frame(30f);
            Assert.Equal(2, DLog.Entries.Count(e => e.Text.EndsWith("MysteryPanel")));
        }

        [Fact]
        public void DLog_KeepsNewest400AndRoundTripsThroughItsFile()
        {
            Host.Reset();
            // 401 entries (0 to 400) leave the newest 400, so the oldest kept is 1.
            for (int i = 0; i <= 400; i++) DLog.Add("test", i.ToString());
            Assert.Equal(400, DLog.Entries.Count);
            Assert.Equal("1", DLog.Entries[0].Text);

            DLog.Entries.Clear();
            DLog.Add("test", "a\tb\nc");
            // Neither appended line, one marked v2 and one with too few fields, comes back on
            // reload, while the tab and newline in the saved text return as spaces.
            File.AppendAllText(Path.Combine(BepInEx.Paths.ConfigPath, "AutoLegacy.Log.test.txt"), "v2\tY1 M1\ttest\told\nv1\tY1 M1\tshort\n");
            // Switching the save slot away and back reloads the entries from the test slot's file.
            Mainload.CunDangIndex_now = "other";
            DLog.SyncSlot();
            Mainload.CunDangIndex_now = "test";
            DLog.SyncSlot();
            Assert.Equal(new[] { "a b c" }, DLog.Entries.Select(e => e.Text));
        }

        [Fact]
        public void DLog_AnEntryBeforeTheFirstMonthKeepsTheSlotsLog()
        {
            Host.Reset();
            File.WriteAllText(Path.Combine(BepInEx.Paths.ConfigPath, "AutoLegacy.Log.test.txt"), "v1\tY1 M1\theal\tearlier\n");
            // The first Add loads the slot's file before appending, so earlier precedes now and
            // stays in the file.
            DLog.Add("aquarium", "now");
            Assert.Equal(new[] { "earlier", "now" }, DLog.Entries.Select(e => e.Text));
            Assert.Contains("\tearlier", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "AutoLegacy.Log.test.txt")));
            // After a slot switch the log starts empty, and later is not written to the test
            // slot's file.
            Mainload.CunDangIndex_now = "other";
            DLog.Add("aquarium", "later");
            Assert.Equal(new[] { "later" }, DLog.Entries.Select(e => e.Text));
            Assert.DoesNotContain("later", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "AutoLegacy.Log.test.txt")));
        }

        [Fact]
        public void Localizer_UnfitTemplateAndUnknownKeyComeBackUnchanged()
        {
            Host.Reset();
            // A template that does not fit two arguments comes back as the plain translation, and
            // an unknown key comes back as the key.
            Assert.Equal(Localizer.Translate("census"), Localizer.Format("census", 1, 2));
            Assert.Equal("no_such_key", Localizer.Translate("no_such_key"));
        }
    }
}
