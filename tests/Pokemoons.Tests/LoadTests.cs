/*
 * Checks what loading the plug-in does, both in the shared in-process host and in the example
 * program run as a separate process. The first test reads the host's level pools, the weights file
 * written under the BepInEx config path and Harmony's patch owners. The other two copy the test
 * output folder, change one file in the copy, run the example with two commands on its input and
 * assert on what it printed. The separate process has its own statics, so a missing bundle or
 * broken weights file there leaves the shared host untouched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Pokemoons.Example;
using Xunit;

namespace Pokemoons.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_RegistersThe151_WritesTheWeights_AndPatchesTheGame()
        {
            // Reading Host starts the plug-in if no earlier test has.
            _ = Game.Host;

            // Every moon's pool holds each species from LethalLib at rarity 0, in dex order.
            foreach (SelectableLevel level in StartOfRound.Instance.levels)
            {
                // Pokemon are told apart from other scrap by a PokemonProp on their prefab, not by
                // name.
                var pokemon = level.spawnableScrap.Where(e => e.spawnableItem.spawnPrefab.GetComponent<PokemonProp>() != null).ToList();
                // Sequence equality, so the species must appear in exactly the dex list's order,
                // not just as the same set.
                Assert.Equal(PokemonList.Gen1PokemonNames, pokemon.Select(e => e.spawnableItem.name));
                Assert.All(pokemon, e => Assert.Equal(0, e.rarity));
            }
            string weights = File.ReadAllText(Path.Combine(Paths.ConfigPath, "PokeMoons.DefaultWeights.txt"));
            // A moon such as "41 Experimentation" splits to "Experimentation", so the file must
            // contain "[Experimentation" and likewise for every moon.
            Assert.All(GameHost.Moons, moon => Assert.Contains("[" + moon.Split(' ')[1], weights));
            // Owners holds the Harmony IDs that patched the method, and the plug-in's modGUID must
            // be one of them.
            Assert.Contains(Plugin.modGUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(RoundManager), "SpawnScrapInLevel")).Owners);
        }

        [Fact]
        public void Load_WithoutTheBundle_LogsItAndPatchesNothing()
        {
            string output = RunExample(folder => File.Delete(Path.Combine(folder, "pokemoons")));

            Assert.Contains("Bundle Not Found", output);
            // The round still spawns items, but none are reported as Pokemon and no dex estimate
            // is printed.
            Assert.Contains("items spawned", output);
            Assert.DoesNotContain("(Pokemon", output);
            Assert.DoesNotContain("Dex: estimated", output);
        }

        [Fact]
        public void Load_WithAMoonWithoutMatchTerms_LoadsTheOthers()
        {
            string output = RunExample(folder =>
            {
                string file = Path.Combine(folder, "PokeMoonsMoonWeights.json");
                JObject weights = JObject.Parse(File.ReadAllText(file));
                ((JObject)weights["moons"]["Vow"]).Remove("match");
                File.WriteAllText(file, weights.ToString());
            });

            Assert.Contains("Plugin taldarix.pokemoons is loaded!", output);
            Assert.Contains("no weights for the moon '56 Vow'", output);
            Assert.DoesNotContain("no weights for the moon '41 Experimentation'", output);
        }

        // The example, run from a copy of this folder that the test has changed.
        static string RunExample(Action<string> change)
        {
            // Each run gets its own temporary folder, deleted before returning.
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // The change is made on the copy before the process starts, so the example loads the
            // changed files.
            change(folder);
            var start = new ProcessStartInfo("dotnet", "Example.dll")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using Process example = Process.Start(start);
            example.StandardInput.Write("round\nland 41 Experimentation\n");
            // Closing input leaves the example nothing to read after the two commands.
            example.StandardInput.Close();
            // Reading all output before WaitForExit keeps a full output pipe from blocking the
            // child while the test waits on it.
            string output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            Directory.Delete(folder, true);
            return output;
        }
    }
}
