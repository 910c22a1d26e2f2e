using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using HarmonyLib;
using LethalQuantities;
using LethalQuantities.Json;
using LethalQuantities.Objects;
using Pokemoons;

// Reads LethalQuantities' per-moon scrap presets so the dex estimates use the table the moon would roll.
// This never writes anything back; if a read fails, the game's own tables are used.
static class LQCompat
    {
        // Set once a read has failed; the presets aren't read again after that.
        static bool _failed;

        /// <summary>
        /// Turns false for the rest of the session after one failed read.
        /// </summary>
        public static bool Enabled =>
            !_failed && Chainloader.PluginInfos.ContainsKey("LethalQuantities");

        public static List<SpawnableItemWithRarity> TryApplyPreset(SelectableLevel level, List<SpawnableItemWithRarity> table)
        {
            try
            {
                return ApplyPreset(level, table);
            }
            catch (Exception)
            {
                // Any exception from ApplyPreset is handled here, including ones thrown when the
                // LethalQuantities types fail to load.
                _failed = true;
                Pokemoons.Plugin.logger.LogWarning("Dex: couldn't read LethalQuantities presets. Using game tables.");
                return null;
            }
        }

        /// <summary>
        /// Not inlined, so the LethalQuantities types are only resolved when this method is called,
        /// inside the try above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static List<SpawnableItemWithRarity> ApplyPreset(SelectableLevel level, List<SpawnableItemWithRarity> table)
        {
            Dictionary<Guid, LevelPreset> presets =
                AccessTools.Field(typeof(LethalQuantities.Plugin), "presets")?.GetValue(LethalQuantities.Plugin.INSTANCE) as Dictionary<Guid, LevelPreset>;

            // A moon without a preset, or whose preset leaves scrap unset, keeps the game's table.
            if (!presets.TryGetValue(SelectableLevelCache.getGuid(level), out LevelPreset preset) || !preset.scrap.set)
            {
                return null;
            }

            // Rarities from the game's table, used for preset items that don't set their own rarity.
            Dictionary<Item, int> current = new Dictionary<Item, int>();

            foreach (SpawnableItemWithRarity entry in table)
            {
                if (entry != null && entry.spawnableItem != null)
                {
                    current.TryGetValue(entry.spawnableItem, out int rarity);
                    current[entry.spawnableItem] = rarity + entry.rarity;
                }
            }

            List<SpawnableItemWithRarity> applied = new List<SpawnableItemWithRarity>();

            foreach (KeyValuePair<Item, LevelPresetItem> pair in preset.scrap.value)
            {
                if (pair.Key == null)
                {
                    continue;
                }

                // A preset item missing from the game's table starts at 0.
                current.TryGetValue(pair.Key, out int rarity);

                // The preset's rarity replaces the game's. For example, a game rarity of 20
                // becomes 5 if the preset sets 5.
                if (pair.Value.rarity.set)
                {
                    rarity = pair.Value.rarity.value;
                }

                // Items at 0 or below are left out, as are game items the preset doesn't list.
                if (rarity > 0)
                {
                    applied.Add(new SpawnableItemWithRarity(pair.Key, rarity));
                }
            }

            // An empty result returns null, so the caller keeps the game's table.
            return applied.Count > 0 ? applied : null;
        }
    }
