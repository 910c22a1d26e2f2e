/*
 * Builds the text for the Pokedex terminal commands: it recognises the dex words, lists all
 * species or one species' entry from DexData's counts and spawn chances, and scans the Pokemon now
 * outside the ship. Init must run before Execute prints an entry with spawn chances, because that
 * path reads the config entry Init binds. A species is addressed by its dex number, which is its
 * index in PokemonList plus one, and the count arrays from DexData are read at that index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace Pokemoons
{
    /// <summary>The Pokedex typed into the ship's terminal: the list, one entry, and a scan of the moon.</summary>
    public static class PokedexCommand
    {
        /// <summary>
        /// Null until Init binds it.
        /// </summary>
        private static ConfigEntry<bool> _hideLockedMoons;

        public static void Init(ConfigFile config)
        {
            // When true, moons in LLLCompat.LockedMoons print as ??? in an entry's spawn list.
            _hideLockedMoons = config.Bind("Pokedex", "HideLockedMoons", true,
                "Show moons that LethalLevelLoader has locked or hidden as ??? in a Pokedex entry.");
        }

        public static bool IsCommand(string word)
        {
            // Exact, case-sensitive match on the two accepted words.
            return word == "dex" || word == "pokedex";
        }

        /// <summary>"scan dex" or "dex scan".</summary>
        public static bool IsScanCommand(string[] words)
        {
            // Exactly two words, in either order; "scan dex now" is not a scan.
            return words.Length == 2 &&
                (words[0] == "scan" && IsCommand(words[1]) || IsCommand(words[0]) && words[1] == "scan");
        }

        /// <summary>The words after the dex word: none for the list, else a name or a dex number.</summary>
        public static string Execute(string[] args)
        {
            // Each array holds one count per species, indexed by dex number minus one, in the same
            // order as names.
            DexData.GetFound(out int[] found, out int[] foundShiny, out int[] onShip);
            List<string> names = PokemonList.Gen1PokemonNames;
            if (args.Length == 0)
            {
                var list = new StringBuilder();
                // Counts species with at least one find, not finds: three Pidgey add 1.
                list.AppendLine($"POKEDEX   {found.Count(c => c > 0)}/{names.Count} found, {foundShiny.Count(c => c > 0)} shiny");
                list.AppendLine();
                for (int i = 0; i < names.Count; i++)
                {
                    list.Append($"#{i + 1:D3} {names[i]}");
                    // Unfound species get only a line break, so each species takes exactly one
                    // line.
                    list.AppendLine(found[i] > 0 ? $"  x{found[i]}, {foundShiny[i]} shiny" : "");
                }
                return list.ToString();
            }

            // Several words are one name ("mr mime"); the terminal has already made them lower case.
            string query = SpawnWeights.Simplify(string.Join("", args));
            // A number is read as a dex number, so "25" gives index 24, Pikachu. Otherwise the
            // simplified query is compared with each simplified name.
            int index = int.TryParse(query, out int number)
                ? number - 1
                : names.FindIndex(n => SpawnWeights.Simplify(n) == query);
            // Rejects numbers outside 1 to 151, since "0" gives -1, as well as names FindIndex did
            // not match.
            if (index < 0 || index >= names.Count)
            {
                return $"No Pokemon called \"{string.Join(" ", args)}\". Type dex for the list.";
            }

            var entry = new StringBuilder();
            entry.AppendLine($"#{index + 1:D3}  {names[index].ToUpperInvariant()}");
            entry.AppendLine();
            // Sold and Released are each the sum of the plain and the shiny array for the species.
            entry.AppendLine($"Found: {found[index]}   Sold: {DexData.Sold[index] + DexData.SoldShiny[index]}   " +
                $"Released: {DexData.Released[index] + DexData.ReleasedShiny[index]}   On ship: {onShip[index]}   " +
                $"Shiny: {foundShiny[index]}");
            entry.AppendLine();

            // A species with no DexEntry is treated like one with an empty SpawnChance map.
            Dictionary<string, float> chances = DexData.DexEntries.TryGetValue(names[index], out DexEntry dex)
                ? dex.SpawnChance
                : new Dictionary<string, float>();
            if (chances.Count == 0)
            {
                entry.AppendLine("Not seen in any moon's loot.");
                return entry.ToString();
            }
            // The locked set is fetched only when the option is on; the empty set lets every moon
            // name print.
            HashSet<string> locked = _hideLockedMoons.Value ? LLLCompat.LockedMoons() : new HashSet<string>();
            entry.AppendLine("Spawns on:");
            // Highest chance first. The value is a fraction, so 0.125 prints as 12.5%.
            foreach (KeyValuePair<string, float> moon in chances.OrderByDescending(c => c.Value))
            {
                // The -22 alignment left-pads each moon name to 22 columns so the percentages line
                // up.
                entry.AppendLine($"  {(locked.Contains(moon.Key) ? "???" : moon.Key),-22} {moon.Value * 100f:0.0}%");
            }
            return entry.ToString();
        }

        /// <summary>The Pokemon out on the moon now, by species.</summary>
        public static string ScanView()
        {
            // Only found is needed here, to mark species not yet found as NEW.
            DexData.GetFound(out int[] found, out _, out _);
            // Keyed by dex number, so the scan lists species in Pokedex order.
            var outside = new SortedDictionary<int, List<PokemonProp>>();
            foreach (PokemonProp pokemon in Object.FindObjectsOfType<PokemonProp>())
            {
                // Props in the ship room are skipped, as are props TryGetDexNumber does not map to
                // a species.
                if (!pokemon.isInShipRoom && DexData.TryGetDexNumber(pokemon, out int dexNumber))
                {
                    if (!outside.TryGetValue(dexNumber, out List<PokemonProp> same))
                    {
                        outside[dexNumber] = same = new List<PokemonProp>();
                    }
                    same.Add(pokemon);
                }
            }
            if (outside.Count == 0)
            {
                return "SCAN: no Pokemon out on this moon.";
            }

            var scan = new StringBuilder();
            // The total is the sum of the group sizes, so every Pokemon counted above.
            scan.AppendLine($"SCAN: {outside.Values.Sum(s => s.Count)} Pokemon out on this moon");
            scan.AppendLine();
            foreach (KeyValuePair<int, List<PokemonProp>> species in outside)
            {
                int shiny = species.Value.Count(p => p.IsShiny);
                scan.Append($"#{species.Key:D3} {PokemonList.Gen1PokemonNames[species.Key - 1]}  x{species.Value.Count}");
                scan.Append(shiny > 0 ? $"  ({shiny} shiny)" : "");
                // NEW marks species whose found count is still zero.
                scan.AppendLine(found[species.Key - 1] == 0 ? "  NEW" : "");
            }
            return scan.ToString();
        }
    }
}
