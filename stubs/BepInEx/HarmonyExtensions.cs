// Stand-in for BepInEx's Harmony extra UnpatchSelf (HarmonyX), written for this project over Lib.Harmony; not BepInEx's code.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            if (harmony == null)
            {
                throw new ArgumentNullException(nameof(harmony));
            }
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
