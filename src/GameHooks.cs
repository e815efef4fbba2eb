/*
 * Static hook methods that collect player objects into a capped pending list and scale experience
 * gains and gold results by multipliers configured on Plugin. The scaling only runs while
 * Plugin.Enabled is present and true and Plugin.SafetyBlocksChanges is false, and both multipliers
 * are clamped to the range 1 to 10.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace SpellBrigadeStatEditorBepInEx
{
    public static class GameHooks
    {
        public static void PlayerAwake(object __instance)
        {
            // Null instances are ignored, and once the list holds 120 entries further players are
            // dropped; duplicates are not checked.
            if (__instance != null && Plugin.PendingPlayers.Count < 120)
            {
                Plugin.PendingPlayers.Add(__instance);
            }
        }

        public static void XpPrefix(ref float experience)
        {
            if (Plugin.Enabled != null && Plugin.Enabled.Value && !Plugin.SafetyBlocksChanges && experience > 0f)
            {
                // A setting of 0.5 acts as 1 and 25 acts as 10, so 50 experience at a multiplier
                // of 3 becomes 150.
                experience *= Math.Max(1f, Math.Min(10f, Plugin.XpMultiplier.Value));
            }
        }

        public static void GoldPostfix(object __result)
        {
            if (__result == null || Plugin.Enabled == null || !Plugin.Enabled.Value || Plugin.SafetyBlocksChanges)
            {
                return;
            }

            var multiplier = Math.Max(1f, Math.Min(10f, Plugin.GoldMultiplier.Value));
            // After clamping, this only catches exactly 1, which skips a reflection pass that
            // would change nothing.
            if (multiplier <= 1f)
            {
                return;
            }

            string[] names = {
                "_BaseGold_k__BackingField",
                "_BonusGoldFromFinalUpgrade_k__BackingField",
                "_BonusGoldFromGoldGainStat_k__BackingField",
                "_BonusGoldFromCurses_k__BackingField",
                "_BonusGoldFromDifficulty_k__BackingField",
                "_BonusGoldFromUnusedCharacter_k__BackingField"
            };

            foreach (var name in names)
            {
                try
                {
                    var field = __result.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        var value = Convert.ToDouble(field.GetValue(__result));
                        // The default Math.Round rounds halves to even, so 7 gold at 1.5 gives
                        // 10.5 and then 10; writing an Int32 into a field of another type throws
                        // and is caught below.
                        field.SetValue(__result, Convert.ToInt32(Math.Round(value * multiplier)));
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one field is logged, and the loop goes on to the remaining
                    // names.
                    Plugin.Logger.LogWarning("Gold field " + name + " error: " + ex.Message);
                }
            }
        }
    }
}
