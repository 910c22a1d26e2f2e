/*
 * Checks the chance Game.Chance reports for a Pokemon on a moon when a LethalQuantities preset is
 * present. The estimate made at round start follows the preset's rarities for that moon, and other
 * moons keep their own. Landing on the moon replaces the estimate with the table rolled there.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using LethalQuantities.Objects;
using Xunit;

namespace Pokemoons.Tests
{
    public class DexSpawnTableTests
    {
        [Fact]
        public void RoundStart_EstimatesEachMoon_ThroughALethalQuantitiesPreset_UntilTheMoonIsRolled()
        {
            const string Vow = "56 Vow";
            Game.Fresh();
            float fromTheFile = Game.Chance("Caterpie", Vow);
            Assert.True(fromTheFile > 0f);

            // The preset keeps Vow's first item at 90, its second at the game's 30, and sets Pikachu at 10: another
            // mod's Pokemon, which Automatic leaves alone.
            SelectableLevel level = Game.Level(Vow);
            var preset = new LevelPreset();
            preset.scrap.set = true;
            preset.scrap.value = new Dictionary<Item, LevelPresetItem>
            {
                [level.spawnableScrap[0].spawnableItem] = new LevelPresetItem(),
                [level.spawnableScrap[1].spawnableItem] = new LevelPresetItem(),
                [Game.Pokemon("Pikachu")] = new LevelPresetItem()
            };
            preset.scrap.value[level.spawnableScrap[0].spawnableItem].rarity.set = true;
            preset.scrap.value[level.spawnableScrap[0].spawnableItem].rarity.value = 90;
            preset.scrap.value[Game.Pokemon("Pikachu")].rarity.set = true;
            preset.scrap.value[Game.Pokemon("Pikachu")].rarity.value = 10;
            LethalQuantities.Plugin.INSTANCE = new LethalQuantities.Plugin();
            // The presets field is private, so it is set by reflection through Harmony's
            // AccessTools, keyed by the Guid the cache gives this moon.
            AccessTools.Field(typeof(LethalQuantities.Plugin), "presets").SetValue(LethalQuantities.Plugin.INSTANCE,
                new Dictionary<Guid, LevelPreset> { [SelectableLevelCache.getGuid(level)] = preset });
            // An entry under this key makes the LethalQuantities mod appear loaded to code that
            // checks BepInEx's Chainloader.
            Chainloader.PluginInfos["LethalQuantities"] = new PluginInfo();
            try
            {
                Game.Printed(Game.Host.StartRound);
                // This is 10 over the preset's total of 90 + 30 + 10 = 130, about 0.0769, checked
                // to four decimal places.
                Assert.Equal(10f / 130f, Game.Chance("Pikachu", Vow), 4);
                Assert.Equal(0f, Game.Chance("Caterpie", Vow));
                Assert.True(Game.Chance("Caterpie", "41 Experimentation") > 0f);

                // Vow's own roll, from the game's table, replaces the estimate.
                Game.LandPokemon(Vow);
                Assert.Equal(fromTheFile, Game.Chance("Caterpie", Vow));
            }
            finally
            {
                // PluginInfos is static, so the entry is removed even when an assert fails, and
                // later tests don't see the mod.
                Chainloader.PluginInfos.Remove("LethalQuantities");
            }
        }
    }
}
