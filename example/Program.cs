/*
 * Runs the plug-in for one short session with no game or engine behind it. It sets the config
 * folder, creates the plug-in and sends it Awake, then fills the game's static data with a small
 * save. It then runs frames and three monthly ticks and prints what the last OnGUI drew. Frame
 * queues clicks by control text before OnGUI and clears clicks and keys after it, so each input
 * counts for one frame only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AutoLegacy;
using BepInEx;
using UnityEngine;

namespace AutoLegacyExample
{
    /// <summary>
    /// Plays the host's part: the loader creates the plug-in and sends it Awake, a small save is
    /// loaded into the game, the engine runs frames and the game runs three months.
    /// </summary>
    internal static class Program
    {
        private static AutoLegacyPlugin _plugin;

        private static void Main(string[] args)
        {
            // With no argument the settings go to a new temp folder, so each run starts without a
            // saved .cfg. It must be set before the plug-in is created, as the base constructor
            // reads it.
            Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0]
                : Path.Combine(Path.GetTempPath(), "autolegacy-" + Guid.NewGuid().ToString("N")));
            _plugin = new AutoLegacyPlugin();
            _plugin.SendMessage("Awake");
            LoadSave();

            // F9 is down in the first frame only. The next two frames click the controls drawn as
            // EN and AQUARIUM (full auto).
            Input.KeysDown.Add(KeyCode.F9);
            Frame();
            Frame("EN");
            Frame("AQUARIUM (full auto)");
            for (int i = 0; i < 8; i++) Frame();
            for (int month = 0; month < 3; month++)
            {
                // Three ticks take the date from year 1 month 11 to year 2 month 2.
                MainUpdate.UpdateMonth();
                for (int i = 0; i < 3; i++) Frame();
            }

            Console.WriteLine();
            foreach (string line in GUI.Drawn) Console.WriteLine(line);
            Console.WriteLine();
            Console.WriteLine("Settings and decision log: " + Paths.ConfigPath);
        }

        // One engine frame, one second of real time later: Update, then OnGUI with the clicks.
        private static void Frame(params string[] clicks)
        {
            Time.unscaledTime += 1f;
            GUI.Clicks.AddRange(clicks);
            _plugin.SendMessage("Update");
            // Clearing here keeps only OnGUI's lines in Drawn, which is what Main prints at the
            // end.
            GUI.Drawn.Clear();
            _plugin.SendMessage("OnGUI");
            GUI.Clicks.Clear();
            Input.KeysDown.Clear();
        }

        // Save slot 1 in year 1, month 11, with game time stopped behind an event popup.
        private static void LoadSave()
        {
            Mainload.CunDangIndex_now = "1";
            Mainload.Time_now = new List<int> { 1, 11 };
            Mainload.OldFenjie = new List<int> { 0, 18 };
            FormulaData.Coins = 10000;
            Mainload.AllMemberState = new List<List<string>>
            {
                new List<string> { "3", "重病" },
                new List<string> { "7", "骨伤" }
            };
            Mainload.Member_now = new List<List<string>>
            {
                Row(4, "Zhang Wei|0|0|0|1|0|0|0|0|Li Na", 6, "40", "3@2"),
                Row(4, "Zhang Ming|0|0|0|1|0|0|0|0|null", 6, "20", "0"),
                Row(4, "Zhang Xiao|0|0|0|1|0|0|0|0|null", 6, "10", "0")
            };
            Mainload.Member_qu = new List<List<string>> { Row(2, "Li Na|0|0|0|0|0|0|0|0|Zhang Wei", 3, "38", "7") };
            List<string> promised = Row(2, "Zhao Lan|0|0|0|0|0|0|0|0|null", 3, "19", "0");
            promised[21] = "3";
            Mainload.Member_other = new List<List<List<string>>>
            {
                new List<List<string>>
                {
                    Row(2, "Wang Yu|0|0|0|0|0|0|0|0|null", 3, "17", "0"),
                    Row(2, "Wang Hua|0|0|0|0|0|0|0|0|null", 3, "19", "0"),
                    Row(2, "Wang Jing|0|0|0|0|0|0|0|0|null", 3, "24", "0")
                },
                new List<List<string>> { promised }
            };
            Mainload.Event_now = new List<List<string>>();
            Mainload.isTimeGoDay = false;
            // The panel adds itself to the live objects in its constructor, so FindObjectsOfType
            // finds it even though no reference to it is kept.
            new EventGInfoPanel();
            Mainload.isShowPanel = true;
        }

        private static List<string> Row(int infoField, string info, int ageField, string age, string state)
        {
            List<string> row = new List<string>(new string[22]);
            row[infoField] = info;
            row[ageField] = age;
            row[15] = state;
            return row;
        }
    }
}
