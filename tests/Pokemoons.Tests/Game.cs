using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Pokemoons.Example;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// Harmony patches and the plug-in's statics are per process: one host, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pokemoons.Tests
{
    /// <summary>The test run's one host, which starts the plug-in as the example does.</summary>
    static class Game
    {
        public static readonly GameHost Host = new GameHost();

        public static ConfigEntry<T> Setting<T>(string section, string key)
        {
            return Plugin.Instance.Config.Bind(section, key, default(T));
        }

        /// <summary>What the action printed.</summary>
        public static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        /// <summary>A new save and round with no props about, Pokemon at 0.95 of the loot and no shinies.</summary>
        public static void Fresh()
        {
            _ = Host;
            Setting<SpawnWeights.WeightsMode>("General", "WeightsMode").Value = SpawnWeights.WeightsMode.Automatic;
            Setting<float>("General", "PokemonShare").Value = 0.95f;
            Setting<int>("Shiny", "ShinyChance").Value = 0;
            Setting<string>("Moon - Experimentation", "Share").Value = "";
            Setting<string>("Moon - Experimentation", "Overrides").Value = "";
            Printed(() =>
            {
                Host.Leave(true);
                Host.Delete();
                Host.StartRound();
            });
        }

        /// <summary>The Pokemon that a landing spawned: at that share, several.</summary>
        public static List<PokemonProp> LandPokemon(string moon = "41 Experimentation")
        {
            List<GrabbableObject> landed = null;
            Printed(() => landed = Host.Land(moon));
            return landed.OfType<PokemonProp>().ToList();
        }

        /// <summary>One more of the item, spawned as the round spawns scrap.</summary>
        public static T Spawn<T>(Item item) where T : GrabbableObject
        {
            GameObject spawned = UnityEngine.Object.Instantiate(item.spawnPrefab);
            spawned.SetActive(true);
            spawned.GetComponent<NetworkObject>().Spawn();
            Host.Spawned.Add(spawned.GetComponent<T>());
            return spawned.GetComponent<T>();
        }

        public static int Number(GrabbableObject item)
        {
            return Host.Spawned.IndexOf(item) + 1;
        }

        public static SelectableLevel Level(string moon)
        {
            return StartOfRound.Instance.levels.Single(l => l.PlanetName == moon);
        }

        public static Item Pokemon(string species)
        {
            return Level("41 Experimentation").spawnableScrap.Single(e => e.spawnableItem.name == species).spawnableItem;
        }

        public static int DexNumber(GrabbableObject pokemon)
        {
            return PokemonList.Gen1PokemonNames.IndexOf(pokemon.itemProperties.name) + 1;
        }

        public static float Chance(string species, string moon)
        {
            return DexData.DexEntries[species].SpawnChance.GetValueOrDefault(moon);
        }
    }
}
