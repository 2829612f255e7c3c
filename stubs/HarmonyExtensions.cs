// Stand-in for the one member of the loader's own Harmony fork that the plug-in calls and that
// Lib.Harmony lacks: PatchAll for a single patch class. The patching itself is Lib.Harmony's.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
