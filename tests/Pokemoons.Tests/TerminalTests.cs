/*
 * Drives the game's terminal through Game.Host.Type and checks the plug-in's screens: the dex
 * list, one species' entry by name or number, and the scan of Pokemon still on the moon. Tests
 * land, ship or sell Pokemon first so the counts are known. One test fakes LethalLevelLoader with
 * a plug-in entry and a route-locked level to check hidden moons, and the last checks that input
 * the plug-in does not handle reaches the game's own terminal.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using LethalLevelLoader;
using Xunit;

namespace Pokemoons.Tests
{
    public class TerminalTests
    {
        /// <summary>
        /// The console output is dropped; only the text that ends up on the screen is returned.
        /// </summary>
        static string Type(string text)
        {
            string screen = null;
            Game.Printed(() => screen = Game.Host.Type(text));
            return screen;
        }

        [Fact]
        public void Dex_ListsAll151_WithWhatHasBeenFound()
        {
            Game.Fresh();
            PokemonProp found = Game.LandPokemon()[0];
            Game.Printed(() => Game.Host.Ship(Game.Number(found)));

            string screen = Type("dex");

            Assert.Contains("1/151 found, 0 shiny", screen);
            // One line per species, each starting with "#", three digits and a space: 151 lines.
            Assert.Equal(151, Regex.Matches(screen, @"^#\d{3} ", RegexOptions.Multiline).Count);
            Assert.Contains($"#{Game.DexNumber(found):D3} {found.itemProperties.name}  x1, 0 shiny", screen);
        }

        [Fact]
        public void DexEntry_ByNameOrNumber_ShowsItsCountsAndMoons_LockedMoonsHidden()
        {
            Game.Fresh();
            PokemonProp sold = Game.LandPokemon()[0];
            string name = sold.itemProperties.name;
            Game.Printed(() => Game.Host.Sell(new[] { Game.Number(sold) }));
            float chance = Game.Chance(name, "41 Experimentation");
            // With the loader's GUID registered and Experimentation route-locked, the entry has to
            // show that moon as ???.
            PatchedContent.ExtendedLevels.Add(new ExtendedLevel { SelectableLevel = Game.Level("41 Experimentation"), IsRouteLocked = true });
            Chainloader.PluginInfos["imabatby.lethallevelloader"] = new PluginInfo();
            try
            {
                string entry = Type("dex " + name.ToLowerInvariant());

                Assert.StartsWith($"#{Game.DexNumber(sold):D3}  {name.ToUpperInvariant()}", entry);
                Assert.Contains("Found: 1   Sold: 1   Released: 0   On ship: 0   Shiny: 0", entry);
                // The chance is shown as a percentage with one decimal: 0.0123 reads "1.2%".
                Assert.Contains($"???                    {chance * 100f:0.0}%", entry);
                Assert.DoesNotContain("Experimentation", entry);
                // Asking by dex number gives exactly the same screen as by name.
                Assert.Equal(entry, Type("dex " + Game.DexNumber(sold)));

                Game.Setting<bool>("Pokedex", "HideLockedMoons").Value = false;
                // "pokedex" works as well as "dex", and with HideLockedMoons off the moon is
                // named.
                Assert.Contains($"41 Experimentation     {chance * 100f:0.0}%", Type("pokedex " + Game.DexNumber(sold)));
            }
            finally
            {
                Game.Setting<bool>("Pokedex", "HideLockedMoons").Value = true;
                PatchedContent.ExtendedLevels.Clear();
                Chainloader.PluginInfos.Remove("imabatby.lethallevelloader");
            }

            // Names with a dot and a space are found: Mr. Mime is #122.
            Assert.StartsWith("#122  MR. MIME", Type("dex mr. mime"));
            Game.Setting<SpawnWeights.WeightsMode>("General", "WeightsMode").Value = SpawnWeights.WeightsMode.Off;
            // With Off mode, a new round gives no species any chance, so Mewtwo has no moon to
            // list.
            Game.Printed(Game.Host.StartRound);
            Assert.Contains("Not seen in any moon's loot.", Type("dex mewtwo"));
        }

        [Fact]
        public void DexEntry_OfNoSuchPokemon_SaysSo()
        {
            Game.Fresh();
            Assert.StartsWith("No Pokemon called \"nosuchmon\". Type dex for the list.", Type("dex nosuchmon"));
            // Numbers outside 1 to 151 are reported as unknown names.
            Assert.StartsWith("No Pokemon called \"152\"", Type("dex 152"));
            Assert.StartsWith("No Pokemon called \"0\"", Type("dex 0"));
        }

        [Fact]
        public void Scan_ListsThePokemonOutOnTheMoon()
        {
            Game.Fresh();
            Game.Setting<int>("Shiny", "ShinyChance").Value = 1;
            var landed = Game.LandPokemon();
            Game.Printed(() => Game.Host.Ship(Game.Number(landed[0])));
            // Everything but the shipped Pokemon, grouped by dex number and in dex order, is what
            // the scan should list.
            var outside = landed.Skip(1).GroupBy(Game.DexNumber).OrderBy(g => g.Key).ToList();

            string scan = Type("scan dex");

            Assert.StartsWith($"SCAN: {landed.Count - 1} Pokemon out on this moon", scan);
            // At ShinyChance 1 every one is shiny, so each line's shiny count equals its count;
            // only the shipped species lacks "NEW".
            Assert.Equal(outside.Select(g => $"#{g.Key:D3} {g.First().itemProperties.name}  x{g.Count()}  ({g.Count()} shiny)" +
                    (g.Key == Game.DexNumber(landed[0]) ? "" : "  NEW")),
                scan.Split('\n').Where(l => l.StartsWith("#")).Select(l => l.TrimEnd()));
            // Both word orders give the same scan.
            Assert.Equal(scan, Type("dex scan"));

            Game.Printed(() => Game.Host.Leave(false));
            // After leaving the moon, nothing is out there.
            Assert.StartsWith("SCAN: no Pokemon out on this moon.", Type("scan dex"));
        }

        [Fact]
        public void TheGamesOwnCommands_AndTheGuardedCases_StillReachTheGame()
        {
            Game.Fresh();
            Assert.StartsWith("[The game's terminal handled \"help\".]", Type("help"));
            Assert.StartsWith("[The game's terminal handled \"scan\".]", Type("scan"));

            // A node that waits for any answer keeps it, dex or not.
            Game.Host.Terminal.currentNode.acceptAnything = true;
            // With acceptAnything set, even "dex" goes to the game's handler.
            Assert.StartsWith("[The game's terminal handled \"dex\".]", Type("dex"));

            // Out of use, the terminal leaves the screen as it is.
            Game.Host.Terminal.terminalInUse = false;
            Game.Host.Terminal.screenText.text += "dex";
            // 3 is the length of "dex", the text just typed on the screen.
            Game.Host.Terminal.textAdded = 3;
            Game.Host.Terminal.OnSubmit();
            Assert.EndsWith("handled \"dex\".]\ndex", Game.Host.Terminal.screenText.text);
        }
    }
}
