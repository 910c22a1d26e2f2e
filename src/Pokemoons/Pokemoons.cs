using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLib.Extras;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Pokemoons
{
    /// <summary>Spawns a Pokemon in the moon's loot pool, by type and difficulty.</summary>
    [HarmonyPatch(typeof(RoundManager), "SpawnScrapInLevel")]
    public static class SpawnScrapPatch
    {
        // Runs after the other prefixes have had their turn at the pool.
        [HarmonyPriority(Priority.Last)]
        public static void Prefix(RoundManager __instance, out SpawnSnapshot __state)
        {
            // An out parameter has to be assigned. Null tells Postfix there is nothing to restore
            // if Apply throws.
            __state = null;
            try
            {
                __state = SpawnWeights.Apply(__instance.currentLevel);
            }
            catch (Exception e)
            {
                Plugin.logger.LogError($"SpawnWeights: {e}");
            }

            // Whatever this moon looks like once everything has been added.
            try
            {
                // This is recorded after Apply, so the dex sees the pool including the added
                // Pokemon.
                DexData.RecordMoon(
                    __instance.currentLevel?.PlanetName,
                    __instance.currentLevel?.spawnableScrap,
                    true);
            }
            catch (Exception e)
            {
                Plugin.logger.LogWarning($"Dex: couldn't record the loot table: {e.Message}");
            }
        }

        public static void Postfix(SpawnSnapshot __state)
        {
            // Give the pool back exactly as the game handed it to us.
            try
            {
                // Apply changes rarities on the level's own entries. Without this, the next round
                // would scale them again (Override) or take the mod's own Pokemon for another
                // mod's (Automatic).
                SpawnWeights.Restore(__state);
            }
            catch (Exception e)
            {
                Plugin.logger.LogError($"SpawnWeights restore: {e}");
            }
        }
    }

    /// <summary>Makes the game's terminal accept the dex's own commands.</summary>
    [HarmonyPatch(typeof(Terminal), "OnSubmit")]
    internal static class TerminalPatch
    {
        [HarmonyPrefix]
        private static bool OnSubmit(Terminal __instance)
        {
            // Same guards the game itself uses before acting on a submission.
            if (!__instance.terminalInUse || __instance.textAdded <= 0 || __instance.screenText == null)
            {
                // Returning true lets the game's own OnSubmit run. Returning false, at the end,
                // skips it.
                return true;
            }
            if (__instance.currentNode != null && __instance.currentNode.acceptAnything)
            {
                // Nodes that accept any input (e.g. prompts waiting for an answer) are left to the
                // game.
                return true;
            }

            string screenText = __instance.screenText.text;
            if (__instance.textAdded > screenText.Length)
            {
                // Substring would throw if textAdded were longer than the screen text.
                return true;
            }

            // What was actually typed, resolved the same way the game resolves it.
            string[] words = screenText.Substring(screenText.Length - __instance.textAdded)
                .Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            bool scan = PokedexCommand.IsScanCommand(words);
            bool handled = scan || (words.Length > 0 && PokedexCommand.IsCommand(words[0]));
            if (!handled)
            {
                return true;
            }

            // Whatever happens, an error ends up in the reply, not thrown back at the game.
            string reply;
            try
            {
                // An unmatched dex command still ends here, so the game never also tries to parse
                // it.
                reply = scan
                    ? PokedexCommand.ScanView()
                    : PokedexCommand.Execute(words.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                Plugin.logger.LogError($"Pokedex: {e}");
                reply = "The Pokedex had a problem. MissingNo is investigating.\n\n\n (See the BepInEx log.)";
            }

            __instance.LoadNewNode(CreateTextNode(reply));
            // This returns focus to the input field, so the player can type the next command
            // without clicking.
            __instance.screenText.ActivateInputField();
            __instance.screenText.Select();
            return false;
        }

        // The same shape the game's own TextPostProcess nodes have.
        private static TerminalNode CreateTextNode(string text)
        {
            var node = ScriptableObject.CreateInstance<TerminalNode>();
            // The two trailing line breaks leave a gap below the reply. clearPreviousText replaces
            // the screen rather than appending to it.
            node.displayText = text + "\n\n";
            node.clearPreviousText = true;
            node.terminalEvent = "";
            return node;
        }
    }
}
