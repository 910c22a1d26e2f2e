using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Pokemoons.Example;
using Xunit;

namespace Pokemoons.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_RegistersThe151_WritesTheWeights_AndPatchesTheGame()
        {
            _ = Game.Host;

            // Every moon's pool holds each species from LethalLib at rarity 0, in dex order.
            foreach (SelectableLevel level in StartOfRound.Instance.levels)
            {
                var pokemon = level.spawnableScrap.Where(e => e.spawnableItem.spawnPrefab.GetComponent<PokemonProp>() != null).ToList();
                Assert.Equal(PokemonList.Gen1PokemonNames, pokemon.Select(e => e.spawnableItem.name));
                Assert.All(pokemon, e => Assert.Equal(0, e.rarity));
            }
            string weights = File.ReadAllText(Path.Combine(Paths.ConfigPath, "PokeMoons.DefaultWeights.txt"));
            Assert.All(GameHost.Moons, moon => Assert.Contains("[" + moon.Split(' ')[1], weights));
            Assert.Contains(Plugin.modGUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(RoundManager), "SpawnScrapInLevel")).Owners);
        }

        [Fact]
        public void Load_WithoutTheBundle_LogsItAndPatchesNothing()
        {
            // The example, run from a copy of this folder without the bundle file.
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory).Where(f => Path.GetFileName(f) != "pokemoons"))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            var start = new ProcessStartInfo("dotnet", "Example.dll")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using Process example = Process.Start(start);
            example.StandardInput.Write("round\nland 41 Experimentation\n");
            example.StandardInput.Close();
            string output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            Directory.Delete(folder, true);

            Assert.Contains("Bundle Not Found", output);
            Assert.Contains("items spawned", output);
            Assert.DoesNotContain("(Pokemon", output);
            Assert.DoesNotContain("Dex: estimated", output);
        }
    }
}
