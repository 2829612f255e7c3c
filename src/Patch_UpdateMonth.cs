using System;
using HarmonyLib;

namespace AutoLegacy
{
    // Runs after the game's own monthly tick has finished.
    [HarmonyPatch(typeof(MainUpdate), "UpdateMonth")]
    internal static class Patch_UpdateMonth
    {
        /// <summary>
        /// Exceptions are swallowed here so a plugin fault never breaks the game's own monthly
        /// update.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix()
        {
            try { AutoLegacyPlugin.OnMonthTick(); }
            catch (Exception e) { if (AutoLegacyPlugin.Log != null) AutoLegacyPlugin.Log.LogWarning("month tick: " + e.Message); }
        }
    }
}
