/*
 * Checks how SpawnWeights reshapes a moon's scrap pool. Landing draws scrap at PokemonShare and
 * afterwards restores the level's own list, while the dex records the chances from the reshaped
 * pool. Preview shows the reshaped pool without landing, and is used to compare the three weights
 * modes, per-moon Share and Overrides, and the protection of progression items. The helpers
 * measure shares of rarity weight over entries that can be drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pokemoons.Example;
using UnityEngine;
using Xunit;

namespace Pokemoons.Tests
{
    public class SpawnTests
    {
        const string Moon = "41 Experimentation";

        /// <summary>
        /// Fraction of the drawable weight the predicate picks: rarities 60 picked and 40 not give
        /// 0.6. A pool with no positive rarity gives 0/0, which is NaN.
        /// </summary>
        static double Share(IEnumerable<SpawnableItemWithRarity> pool, Func<Item, bool> which)
        {
            var drawn = pool.Where(e => e.rarity > 0).ToList();
            return drawn.Where(e => which(e.spawnableItem)).Sum(e => (double)e.rarity) / drawn.Sum(e => e.rarity);
        }

        static bool IsPokemon(Item item) => item.spawnPrefab.GetComponent<PokemonProp>() != null;

        /// <summary>
        /// Adds every entry with that name, so duplicates add up and a missing name gives 0.
        /// </summary>
        static int Rarity(IEnumerable<SpawnableItemWithRarity> pool, string name) =>
            pool.Where(e => e.spawnableItem.name == name).Sum(e => e.rarity);

        [Fact]
        public void Landing_SpawnsPokemonAtTheShareByTheFile_AndPutsThePoolBack()
        {
            Game.Fresh();
            Game.Setting<float>("General", "PokemonShare").Value = 0.5f;
            List<SpawnableItemWithRarity> pool = Game.Level(Moon).spawnableScrap;
            // Item and rarity pairs are copied now, since the entries themselves could be changed
            // in place.
            var before = pool.Select(e => (e.spawnableItem, e.rarity)).ToList();

            Game.LandPokemon();

            Assert.Equal(before, pool.Select(e => (e.spawnableItem, e.rarity)));
            // The dex saw the pool the scrap was drawn from: half Pokemon, the other loot scaled up to keep its detail.
            Assert.InRange(DexData.DexEntries.Values.Sum(e => e.SpawnChance.GetValueOrDefault(Moon)), 0.49f, 0.51f);
            // Rattata's chance is 60 to Pikachu's 6, a ratio of 10; precision 0 compares them
            // rounded to whole numbers.
            Assert.Equal(60f / 6f, Game.Chance("Rattata", Moon) / Game.Chance("Pikachu", Moon), 0);
            // Mew has no chance of spawning on this moon.
            Assert.Equal(0f, Game.Chance("Mew", Moon));
        }

        [Fact]
        public void Modes_AutomaticLeavesAnotherModsPokemon_OverrideReplacesThem_OffAddsNone()
        {
            Game.Fresh();
            SelectableLevel level = Game.Level(Moon);
            // The drawable pool plus Mew at rarity 10, standing for a Pokemon another mod added.
            var table = level.spawnableScrap.Where(e => e.rarity > 0).Append(new SpawnableItemWithRarity(Game.Pokemon("Mew"), 10)).ToList();

            // In Automatic mode a pool that already holds a Pokemon comes back with its rarities
            // unchanged.
            Assert.Equal(table.Select(e => e.rarity), SpawnWeights.Preview(level, table).Select(e => e.rarity));
            // Without one, Automatic mode adds the Pokemon, so Rattata gets weight.
            Assert.True(Rarity(SpawnWeights.Preview(level, level.spawnableScrap), "Rattata") > 0);

            Game.Setting<SpawnWeights.WeightsMode>("General", "WeightsMode").Value = SpawnWeights.WeightsMode.Override;
            List<SpawnableItemWithRarity> overridden = SpawnWeights.Preview(level, table);
            // Override drops the other mod's Mew to 0 and puts in the file's Pokemon.
            Assert.Equal(0, Rarity(overridden, "Mew"));
            Assert.True(Rarity(overridden, "Rattata") > 0);

            Game.Setting<SpawnWeights.WeightsMode>("General", "WeightsMode").Value = SpawnWeights.WeightsMode.Off;
            // Off adds no Pokemon, so their share of the drawable weight is 0.
            Assert.Equal(0, Share(SpawnWeights.Preview(level, level.spawnableScrap), IsPokemon));
        }

        [Fact]
        public void AMoonsShareAndOverrides_ReplaceTheDefaults()
        {
            Game.Fresh();
            SelectableLevel level = Game.Level(Moon);
            Game.Setting<string>("Moon - Experimentation", "Share").Value = "0.2";
            // Mixes "name:weight" and "name=weight", lower case, a name not in the dex and a
            // weight that is not a number.
            Game.Setting<string>("Moon - Experimentation", "Overrides").Value = "Pikachu:0, mew=50, Missingno:5, Rattata:x";

            List<SpawnableItemWithRarity> pool = SpawnWeights.Preview(level, level.spawnableScrap);
            // The moon's Share of 0.2 replaces the 0.95 PokemonShare set by Fresh.
            Assert.InRange(Share(pool, IsPokemon), 0.19, 0.21);
            // An override of 0 removes Pikachu.
            Assert.Equal(0, Rarity(pool, "Pikachu"));
            // A broken entry leaves the file's weight: Mew 50 against Rattata's 60.
            Assert.Equal(50.0 / 60.0, (double)Rarity(pool, "Mew") / Rarity(pool, "Rattata"), 1);

            Game.Setting<string>("Moon - Experimentation", "Share").Value = "2";
            // A Share of 2 is not used; the pool falls back to the 0.95 PokemonShare.
            Assert.InRange(Share(SpawnWeights.Preview(level, level.spawnableScrap), IsPokemon), 0.94, 0.96);

            // Dine keeps the file's own share whatever PokemonShare says.
            SelectableLevel dine = Game.Level("7 Dine");
            // Dine comes out at 0.25.
            Assert.InRange(Share(SpawnWeights.Preview(dine, dine.spawnableScrap), IsPokemon), 0.24, 0.26);
        }

        [Fact]
        public void ProgressionItems_KeepTheirShareOfThePool()
        {
            Game.Fresh();
            SelectableLevel level = Game.Level(Moon);
            // A made-up Videotape item, in no moon's pool, is added to the table at rarity 10.
            Item tape = ScriptableObject.CreateInstance<Item>();
            tape.name = tape.itemName = "Videotape";
            var table = level.spawnableScrap.Where(e => e.rarity > 0).Append(new SpawnableItemWithRarity(tape, 10)).ToList();
            // Written in lower case, yet it still picks out "Toy robot".
            Game.Setting<string>("Progression", "ExtraProgressionItems").Value = "toy robot";
            try
            {
                List<SpawnableItemWithRarity> pool = SpawnWeights.Preview(level, table);
                // The table's drawable rarities total 110; the tape keeps its 10/110 and the toy
                // robot its 30/110 after the Pokemon are added.
                Assert.Equal(10.0 / 110.0, Share(pool, i => i == tape), 2);
                Assert.Equal(30.0 / 110.0, Share(pool, i => i.name == "Toy robot"), 2);

                Game.Setting<bool>("Progression", "ProtectProgressionItems").Value = false;
                // Unprotected, the tape is scaled with the other loot to the 0.05 left by a 0.95
                // share: 0.05 × 10/110 ≈ 0.0045.
                Assert.Equal(0.05 * 10.0 / 110.0, Share(SpawnWeights.Preview(level, table), i => i == tape), 3);
            }
            finally
            {
                // Settings outlive the test on the shared host, so they are put back even when an
                // assert fails.
                Game.Setting<string>("Progression", "ExtraProgressionItems").Value = "";
                Game.Setting<bool>("Progression", "ProtectProgressionItems").Value = true;
            }
        }

        [Fact]
        public void EveryMoonOfTheFile_GetsPokemon_AndEverySpeciesAMoon()
        {
            Game.Fresh();

            // Every moon has at least one species with a chance there.
            Assert.All(GameHost.Moons, moon => Assert.Contains(DexData.DexEntries.Values, e => e.SpawnChance.ContainsKey(moon)));
            // And every species has a chance on at least one moon.
            Assert.All(DexData.DexEntries.Values, e => Assert.NotEmpty(e.SpawnChance));
        }
    }
}
