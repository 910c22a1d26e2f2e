/*
 * Loads per-moon Pokemon weights from a JSON file (the plugin folder's copy first, else one
 * embedded in the assembly), binds the matching BepInEx settings, and rewrites a moon's loot list
 * so that a set share of its total weight is Pokemon. Init loads the file and binds the settings,
 * and RegisterItem supplies the Pokemon items. Apply and Preview then read these static tables,
 * and species with no registered item are skipped. Apply edits the level's own list and rarities
 * in place and returns a SpawnSnapshot that Restore uses to put both back. Preview runs the same
 * edit on a copied list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using Newtonsoft.Json.Linq;

namespace Pokemoons
{
    // The data file, in JSON so it's easy to edit: moon weights and the list of progression items
    [Serializable]
    public class MoonWeightsFile
    {
        /// <summary>
        /// Used as a moon's share when the moon has no share of its own, and as the default for the
        /// PokemonShare setting.
        /// </summary>
        public float defaultShare;
        /// <summary>
        /// Raw names, compared against item names only after both go through Simplify.
        /// </summary>
        public string[] progressionItems;
        public MoonEntry[] moons;
    }

    // One moon in the weights file
    [Serializable]
    public class MoonEntry
    {
        /// <summary>
        /// Both the config section heading and the key for the per-moon setting dictionaries.
        /// </summary>
        public string   name;
        public string   levelKey;
        /// <summary>
        /// Looked up against SimplifyMoon output without being simplified themselves, so a term
        /// only ever matches if it is already lower case, letters and digits.
        /// </summary>
        public string[] match;
        public float    share;
        /// <summary>
        /// Parallel to weights: species[i] goes with weights[i].
        /// </summary>
        public string[] species;
        public int[]    weights;
    }

    /// <summary>
    /// The moon's original entries and their rarities, put back after the spawn loop.
    /// </summary>
    public class SpawnSnapshot
    {
        /// <summary>
        /// The live list that was edited, so Restore can refill that same object.
        /// </summary>
        public List<SpawnableItemWithRarity> list;
        /// <summary>
        /// Taken before any entry is removed or rescaled; null entries are kept so positions line
        /// up with rarities.
        /// </summary>
        public SpawnableItemWithRarity[]     entries;
        public int[]                         rarities;
    }

    /// <summary>
    /// Gives each moon Pokemon in its loot pool, by type and difficulty, out of the recommended
    /// weights file.
    /// </summary>
    public static class SpawnWeights
    {
        private static MoonWeightsFile _data;
        /// <summary>
        /// Match term to moon; when two moons share a term, the one bound later wins.
        /// </summary>
        private static readonly Dictionary<string, MoonEntry> _moonByMatch = new Dictionary<string, MoonEntry>();
        /// <summary>
        /// Simplified Pokemon name to its item; a later registration with the same simplified name
        /// replaces the earlier one.
        /// </summary>
        private static readonly Dictionary<string, Item> _itemsByName = new Dictionary<string, Item>();
        /// <summary>
        /// Every registered Pokemon item, used to tell Pokemon apart from other scrap in a pool.
        /// </summary>
        private static readonly HashSet<Item> _pokemonItems = new HashSet<Item>();
        /// <summary>
        /// Keys already logged by Report during this session.
        /// </summary>
        private static readonly HashSet<string> _reportedKeys = new HashSet<string>();

        /// <summary>How Pokemon are added to the moons' loot pools.</summary>
        public enum WeightsMode
        {
            /// <summary>Recommended weights, on moons other mods haven't spawned Pokemon on.</summary>
            Automatic,
            /// <summary>The recommended weights, on every moon.</summary>
            Override,
            /// <summary>Leave the table alone.</summary>
            Off
        }

        private const string DataFileName = "PokeMoonsMoonWeights.json";

        private static ConfigEntry<WeightsMode> _mode;
        private static ConfigEntry<float>       _defaultGlobalPokeScrapShare;
        /// <summary>
        /// Keyed by MoonEntry.name, one entry per moon in the file; ApplyTo indexes these directly,
        /// so every moon it can reach must have been bound here.
        /// </summary>
        private static readonly Dictionary<string, ConfigEntry<string>> _moonShare =
            new Dictionary<string, ConfigEntry<string>>();
        private static readonly Dictionary<string, ConfigEntry<string>> _moonOverrides =
            new Dictionary<string, ConfigEntry<string>>();
        private static ConfigEntry<bool>   _protectProgression;
        private static ConfigEntry<string> _extraProgression;

        // The Pokemon total to aim for, so small weights keep their resolution after rounding.
        private const int TargetPokemonPoints = 500;

        // The most the existing weights are scaled up by.
        private const int MaxMultiplier = 100;

        public static void Init(ConfigFile config, string pluginDir)
        {
            // Loaded before binding so the file's defaultShare can be the default for
            // PokemonShare; 0.5 is used when the file can't be read.
            _data = LoadData(pluginDir);

            _mode = config.Bind("General", "WeightsMode", WeightsMode.Automatic,
                "How Pokemon are added to each moon's loot pool. Automatic (recommended): use recommended " +
                "spawn weights, where Pokemon appear on moons that match their type and difficulty, except " +
                "on moons where another mod (e.g. LethalQuantities) adds Pokemon itself. Override: always " +
                "use the recommended weights, replacing any from other mods. Off: Pokemon only spawn where " +
                "another mod gives them weights.");

            _defaultGlobalPokeScrapShare = config.Bind("General", "PokemonShare",
                _data != null ? _data.defaultShare : 0.5f,
                new ConfigDescription(
                    "Share of each moon's loot that is Pokemon, from 0 to 0.95 (0.5 = half). Applies to " +
                    "every moon except Dine, and moons with a Share set in the moon-specific section later.",
                    new AcceptableValueRange<float>(0f, 0.95f)));

            _protectProgression = config.Bind("Progression", "ProtectProgressionItems", true,
                "Raise the weights of progression items (moon-unlocking videotapes and logs) so adding " +
                "the Pokemon doesn't make them rarer.");

            _extraProgression = config.Bind("Progression", "ExtraProgressionItems", "",
                "Item names to protect, separated by commas. Names are matched ignoring case and punctuation. " +
                "NOTE: Wesley's Moons progression as of v81 is already covered.");

            // The general settings are bound before this exit, so they still appear in the config
            // even when the file is missing.
            if (_data == null)
            {
                Plugin.logger.LogError(
                    "SpawnWeights: couldn't read PokeMoonsMoonWeights.json. " +
                    "Pokemon will not spawn automatically.");
                return;
            }

            foreach (MoonEntry moon in _data.moons)
            {
                string heading = "Moon - " + moon.name;
                // The hint names the moon's own share only where HasOverriddenShare is true,
                // because only then does a blank Share fall back to it.
                _moonShare[moon.name] = config.Bind(heading, "Share", "",
                    "Share of this moon's loot that is Pokemon, from 0 to 0.95 (e.g. 0.3). Leave blank for " +
                    (HasOverriddenShare(moon)
                        ? $"this moon's built-in value ({moon.share:0.##})."
                        : "the [General] PokemonShare."));
                _moonOverrides[moon.name] = config.Bind(heading, "Overrides", "",
                    "Set Pokemon spawns on this moon, as Name:Weight separated by commas, e.g. Bulbasaur:0, Pikachu:30, Mew:3. Weight 0 removes the Pokemon from this moon; a number above 0 sets it. Weights use the same scale as PokeMoons.DefaultWeights.txt. Leave blank for the built-in table.");

                // Each alias maps to the same MoonEntry object, so any of them finds the moon's
                // settings.
                foreach (string term in moon.match)
                {
                    _moonByMatch[term] = moon;
                }
            }

            // Written only after a successful load, since it reads _data.
            WriteReferenceFile();
            Plugin.logger.LogInfo(
                $"SpawnWeights: loaded weights for {_data.moons.Length} moons.");
        }

        /// <summary>Registers one Pokemon found under Assets/Pokemons/Pokemons.</summary>
        public static void RegisterItem(string name, Item item)
        {
            // Keyed by the simplified name so "Mr. Mime", "mr mime" and "MrMime" all find the same
            // item.
            _itemsByName[Simplify(name)] = item;
            _pokemonItems.Add(item);
        }

        // The JSON in the plugin's folder, or the embedded copy in case someone deletes it
        private static MoonWeightsFile LoadData(string pluginDir)
        {
            try
            {
                string json = null;

                string path = Path.Combine(pluginDir, DataFileName);
                // A file next to the plugin takes priority over the copy embedded in the assembly.
                if (File.Exists(path))
                {
                    json = File.ReadAllText(path);
                    Plugin.logger.LogInfo("SpawnWeights: using " + path);
                }
                else
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // Resource names carry a namespace prefix, so the match is on the ending,
                    // ignoring case.
                    string name = assembly.GetManifestResourceNames()
                        .FirstOrDefault(n => n.EndsWith(
                            DataFileName, StringComparison.OrdinalIgnoreCase));
                    if (name == null)
                    {
                        return null;
                    }
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        json = reader.ReadToEnd();
                    }
                }

                // A leading byte-order mark is stripped before parsing. Any exception from reading
                // or parsing lands in the catch below, so callers only ever see data or null.
                return ParseData(json.TrimStart('\uFEFF'));
            }
            catch (Exception e)
            {
                Plugin.logger.LogError(
                    $"SpawnWeights: failed to read the weights file: {e}");
                return null;
            }
        }

        /// <summary>
        /// Expects "moons" as an object keyed by moon name, each with a "weights" object of species
        /// to number.
        /// </summary>
        private static MoonWeightsFile ParseData(string text)
        {
            JObject root = JObject.Parse(text);
            var data = new MoonWeightsFile
            {
                defaultShare     = (float)root["defaultShare"],
                progressionItems = root["progressionItems"]?.ToObject<string[]>()
            };

            var moons  = new List<MoonEntry>();
            // When "moons" is missing or not an object, the result has no moons and every moon
            // later gets the no-entry path in ApplyTo.
            if (root["moons"] is JObject moonsByName)
            {
                foreach (JProperty prop in moonsByName.Properties())
                {
                    // Non-object moon values are skipped rather than failing the whole file.
                    if (!(prop.Value is JObject moon))
                    {
                        continue;
                    }
                    // A moon object without "weights" makes this throw, which fails the whole load
                    // in LoadData.
                    List<JProperty> weights = (moon["weights"] as JObject).Properties().ToList();
                    // A missing share becomes 0, which HasOverriddenShare treats as "use the
                    // default". Weights are rounded to the nearest integer with midpoint-to-even,
                    // so 2.5 becomes 2 and 3.5 becomes 4.
                    moons.Add(new MoonEntry
                    {
                        name    = prop.Name,
                        levelKey = (string)moon["levelKey"],
                        match   = moon["match"]?.ToObject<string[]>() ?? new string[0],
                        share   = (float?)moon["share"] ?? 0f,
                        species = weights.Select(w => w.Name).ToArray(),
                        weights = weights.Select(
                                               w => (int)Math.Round((double)w.Value)).ToArray()
                    });
                }
            }
            data.moons = moons.ToArray();
            return data;
        }

        /// <summary>Writes the defaults as plain text, for people to copy into the Overrides.</summary>
        private static void WriteReferenceFile()
        {
            // Failures here are logged only at debug level; the file is a convenience and spawning
            // does not depend on it.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SPOILERS! PokeMoons default Pokemon weights.");
                sb.AppendLine("See the Thunderstore readme for info about how to build your own weights.");
                foreach (MoonEntry moon in _data.moons)
                {
                    // A moon whose share matches the file default is shown without one, mirroring
                    // how AllPokeScrapShareOnMoon falls back.
                    string heading = HasOverriddenShare(moon)
                        ? $"[{moon.name}]  own share {moon.share:0.##}"
                        : "[" + moon.name + "]";
                    sb.AppendLine();
                    sb.AppendLine(heading);
                    // Every species, largest weight first, so building your own set of
                    // Overrides is filling in the numbers here.
                    var sorted = moon.species.Zip(moon.weights, (s, w) => new { s, w })
                                             .OrderByDescending(x => x.w).ThenBy(x => x.s);
                    foreach (var each in sorted)
                    {
                        sb.AppendLine($"  {each.s}: {each.w}");
                    }
                }
                // Rewritten in the BepInEx config folder each time Init succeeds, so edits to this
                // file are not kept.
                File.WriteAllText(Path.Combine(Paths.ConfigPath, "PokeMoons.DefaultWeights.txt"),
                    sb.ToString());
            }
            catch (Exception e)
            {
                Plugin.logger.LogDebug(
                    "SpawnWeights: couldn't write the reference file: " + e.Message);
            }
        }

        // Patch entry

        /// <summary>Adds the Pokemon to this moon's loot pool. Returns what to put back.</summary>
        public static SpawnSnapshot Apply(SelectableLevel level)
        {
            // Returning null tells Restore there is nothing to undo.
            if (level == null)
            {
                return null;
            }
            return ApplyTo(level, level.spawnableScrap);
        }

        /// <summary>
        /// The pool for a moon, after all Pokemon are added, without spawning anything. Used by the
        /// Pokedex to show what can be found on each moon.
        /// </summary>
        public static List<SpawnableItemWithRarity> Preview(SelectableLevel level,
            IEnumerable<SpawnableItemWithRarity> table)
        {
            // New entry objects are built so the in-place rescaling in ApplyTo changes only this
            // copy and never the level's own rarities; the snapshot it returns is discarded.
            var list = table.Where(e => e != null && e.spawnableItem != null)
                .Select(e => new SpawnableItemWithRarity(e.spawnableItem, e.rarity))
                .ToList();
            ApplyTo(level, list);
            return list;
        }

        /// <summary>The shared edit: adds the Pokemon entries and rescales, to one pool.</summary>
        private static SpawnSnapshot ApplyTo(SelectableLevel level, List<SpawnableItemWithRarity> list)
        {
            // _data is checked first, so _mode is not read when loading failed.
            if (_data == null || _mode.Value == WeightsMode.Off)
            {
                return null;
            }

            string moonName = level.PlanetName;
            string simple   = SimplifyMoon(moonName);
            // SimplifyMoon turns "41 Experimentation" into "experimentation" before the lookup.
            if (!_moonByMatch.TryGetValue(simple, out MoonEntry moon))
            {
                // A moon with no entry gets no Pokemon.
                Report("nomoon:" + moonName,
                    $"SpawnWeights: no weights for the moon '{moonName}' (simplified '{simple}'), " +
                    "so no Pokemon are added there.");
                return null;
            }

            // What's here already, split into other items and Pokemon.
            var others = list.Where(
                e => e != null && e.spawnableItem != null && !_pokemonItems.Contains(e.spawnableItem)).ToList();
            // Every early return from here up to the snapshot leaves the list untouched, so a null
            // result always means nothing was changed.
            var existing = list.Where(
                e => e != null && e.spawnableItem != null && _pokemonItems.Contains(e.spawnableItem)).ToList();

            // In Automatic mode a single Pokemon entry with a positive rarity means another mod
            // owns this moon's Pokemon. In Override mode they are removed below and replaced.
            if (_mode.Value == WeightsMode.Automatic &&
                existing.Any(e => e.rarity > 0))
            {
                Report("existing:" + moonName,
                    $"SpawnWeights: '{moonName}' already has Pokemon weights set by another mod, so they are left alone.");
                return null;
            }

            // Only positive rarities count; a pool with no weighted non-Pokemon items is left
            // alone, which also keeps the later division away from zero.
            double othersTotal = others.Where(e => e.rarity > 0).Sum(e => (double)e.rarity);
            if (othersTotal <= 0)
            {
                return null;
            }

            // The share is at most 0.95, so 1 - share in the formula below stays at least 0.05.
            double pokemonShare = AllPokeScrapShareOnMoon(moon);
            if (pokemonShare <= 0)
            {
                return null;
            }
            // The file's table first, then the moon's Overrides on top; an override of 0 keeps the
            // key but the filter below drops it.
            var weights = new Dictionary<string, int>();
            for (int i = 0; i < moon.species.Length; i++)
            {
                weights[Simplify(moon.species[i])] = moon.weights[i];
            }
            foreach (KeyValuePair<string, int> pair in ParsePairs(_moonOverrides[moon.name].Value, moon.name))
            {
                weights[pair.Key] = pair.Value;
            }

            // Species with no registered item and species at weight 0 are dropped here.
            List<KeyValuePair<string, int>> kept = weights
                .Where(kv => kv.Value > 0 && _itemsByName.ContainsKey(kv.Key)).ToList();
            double pokemonTotal = kept.Sum(kv => (double)kv.Value);
            if (pokemonTotal <= 0)
            {
                return null;
            }

            // Captured before RemoveAll and before any rarity changes, so Restore can return the
            // exact original order and values.
            var snapshot = new SpawnSnapshot
            {
                list = list,
                entries = list.ToArray(),
                rarities = list.Select(e => e == null ? 0 : e.rarity).ToArray()
            };

            // Clears old Pokemon entries, including zero-rarity ones and, in Override mode, those
            // from other mods.
            list.RemoveAll(e => e != null && e.spawnableItem != null && _pokemonItems.Contains(e.spawnableItem));

            // Solves P / (O + P) = share for the Pokemon total P. With others at 200 and share
            // 0.5, wanted is 0.5 * 200 / 0.5 = 200.
            double wanted = pokemonShare * othersTotal / (1.0 - pokemonShare);
            // Continuing the example, ceil(500 / 200) = 3. A wanted of 10 gives 50, and a wanted
            // below 5 is capped at 100.
            int    multiplier = (int)Math.Max(1, Math.Min(MaxMultiplier,
                Math.Ceiling(TargetPokemonPoints / wanted)));

            // These are the live entries from the list, so their rarities change in place; Restore
            // undoes it.
            foreach (SpawnableItemWithRarity entry in others)
            {
                if (entry.rarity > 0)
                {
                    entry.rarity *= multiplier;
                }
            }

            // The scaled total of the non-Pokemon items, 200 * 3 = 600 in the example.
            double addedPokemon = othersTotal * multiplier;
            double addedTotal   = 0;
            foreach (KeyValuePair<string, int> kv in kept)
            {
                // Each species gets its fraction of wanted * multiplier, so the Pokemon sum to
                // about 600 and take half the pool. Any species that rounds to 0 still gets 1, so
                // it stays possible.
                int rarity = Math.Max(1, (int)Math.Round(kv.Value * wanted * multiplier / pokemonTotal));
                list.Add(new SpawnableItemWithRarity(_itemsByName[kv.Key], rarity));
                addedTotal += rarity;
            }

            double protectedMultiplier = 1.0;
            if (_protectProgression.Value)
            {
                HashSet<string> names = ProgressionNames();
                // Read after the multiplier was applied, so these rarities are already scaled.
                var progression = others.Where(e => e.rarity > 0 &&
                    names.Contains(Simplify(e.spawnableItem.itemName))).ToList();
                double progressionTotal = progression.Sum(e => (double)e.rarity);
                // The scaled total of the non-Pokemon items that are not progression items.
                double otherItems       = addedPokemon - progressionTotal;
                if (progression.Count > 0 && otherItems > 0)
                {
                    // Keeps each progression item's odds against everything else as before. With
                    // progression at 30, others at 570 and 600 added, the factor is 1170 / 570,
                    // about 2.05, and 30 becomes 62: 62 / 1232 is about 5%, as 30 / 600 was.
                    protectedMultiplier = (otherItems + addedTotal) / otherItems;
                    foreach (SpawnableItemWithRarity e in progression)
                    {
                        e.rarity = (int)Math.Round(e.rarity * protectedMultiplier);
                    }
                }
            }
            return snapshot;
        }

        /// <summary>
        /// Accepts the null that Apply returns when it changed nothing.
        /// </summary>
        public static void Restore(SpawnSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return;
            }
            // Refills the same list object the game holds, rather than assigning a new one.
            snapshot.list.Clear();
            snapshot.list.AddRange(snapshot.entries);
            // Null entries had no rarity to save and are skipped.
            for (int i = 0; i < snapshot.entries.Length; i++)
            {
                if (snapshot.entries[i] != null)
                {
                    snapshot.entries[i].rarity = snapshot.rarities[i];
                }
            }
        }

        // Moon data

        /// <summary>A weights file's moon can have its own share. An older one doesn't, and uses the File default.</summary>
        private static bool HasOverriddenShare(MoonEntry moon)
        {
            // Example with a default of 0.5: a moon share of 0.3 counts as its own, while 0.5 or 0
            // do not.
            return moon.share > 0f && Math.Abs(moon.share - _data.defaultShare) > 0.001f;
        }

        /// <summary>The share for one moon, from that moon's own value, PokemonShare, and then an entry in the [Moon - ...] sections.</summary>
        private static double AllPokeScrapShareOnMoon(MoonEntry moon)
        {
            // Order of precedence: a valid per-moon Share setting, then the moon's own share from
            // the file, then the general PokemonShare.
            double result = HasOverriddenShare(moon) ? moon.share : _defaultGlobalPokeScrapShare.Value;
            string text = _moonShare[moon.name].Value;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Parsed with the invariant culture, so "0.3" works and "0,3" is rejected and
                // reported.
                if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double share) && share >= 0 && share <= 0.95)
                {
                    result = share;
                }
                else
                {
                    Report("badshare:" + moon.name,
                        $"SpawnWeights: the Share '{text}' for {moon.name} isn't a number from 0 to 0.95; using the default instead.");
                }
            }
            // A final clamp keeps the result in 0 to 0.95 whichever source supplied it.
            return Math.Min(Math.Max(result, 0), 0.95);
        }

        private static HashSet<string> ProgressionNames()
        {
            // The file's list plus the ExtraProgressionItems setting, all simplified so
            // punctuation and case don't matter.
            var set = new HashSet<string>(
                (_data.progressionItems ?? new string[0]).Select(Simplify));
            foreach (string extra in SplitList(_extraProgression.Value))
            {
                set.Add(Simplify(extra));
            }
            return set;
        }

        /// <summary>One moon's own override weights (blank, or broken entries, leave the base table as-is).</summary>
        private static IEnumerable<KeyValuePair<string, int>> ParsePairs(string text, string moonName)
        {
            foreach (string piece in SplitList(text))
            {
                // Either ':' or '=' separates name and weight; splitting into at most two parts
                // sends anything after a second separator into the weight text, which then fails
                // to parse.
                string[] parts = piece.Split(new[] { ':', '=' }, 2);
                // Negative or non-integer weights are reported once and skipped; 0 is accepted and
                // removes the species.
                if (parts.Length != 2 || !int.TryParse(parts[1].Trim(), out int rarity) || rarity < 0)
                {
                    // The key includes the piece itself, so each distinct bad entry is logged
                    // once.
                    Report("badpair:" + moonName + ":" + piece,
                        $"SpawnWeights: couldn't read '{piece}' in the Overrides for {moonName} (expected Name:Weight); ignoring it.");
                    continue;
                }
                string name = Simplify(parts[0]);
                // Only registered Pokemon are accepted; other names are reported and skipped.
                if (!_itemsByName.ContainsKey(name))
                {
                    Report("badname:" + moonName + ":" + name,
                        $"SpawnWeights: no Pokemon called '{parts[0].Trim()}' (Overrides for {moonName}); ignoring it.");
                    continue;
                }
                yield return new KeyValuePair<string, int>(name, rarity);
            }
        }

        private static IEnumerable<string> SplitList(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                yield break;
            }
            // Commas, semicolons and line breaks all separate entries, and blank pieces are
            // dropped.
            foreach (string piece in text.Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(piece))
                {
                    yield return piece.Trim();
                }
            }
        }

        // Lower case, letters and digits only, so the same moon/item is recognised across names.

        /// <summary>A moon's shown name without its leading route number, simplified.</summary>
        public static string SimplifyMoon(string planetName)
        {
            // A null name becomes empty, so it simplifies to "" and only matches a "" key.
            string name = planetName ?? "";
            // The route number in front of the shown name ("41 Experimentation")
            name = Regex.Replace(name, @"^\s*\d+\s*", "");
            return Simplify(name);
        }

        /// <summary>
        /// Example: "Mr. Mime" becomes "mrmime". Null or empty input returns "".
        /// </summary>
        public static string Simplify(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                // Letters and digits from any script are kept and lower-cased with the invariant
                // culture.
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }
            return sb.ToString();
        }

        /// <summary>Logs each message once per session, so the log is not flooded.</summary>
        private static void Report(string key, string message)
        {
            // HashSet.Add returns false for a key already seen, which suppresses the repeat.
            if (_reportedKeys.Add(key))
            {
                Plugin.logger.LogInfo(message);
            }
        }
    }
}
