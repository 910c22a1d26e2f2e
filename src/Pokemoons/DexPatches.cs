/*
 * Keeps a per-save Pokedex: which Pokemon were sold at the desk or released at the end of a round
 * (normal and shiny), and each Pokemon's spawn weight and chance on each moon. Harmony patches on
 * round start, end-of-round despawn, desk sales, game saves and save deletion feed the static
 * DexData store. Counts live in four arrays indexed by dex number - 1, held in a dex file
 * alongside the current save. Only the host loads, changes and writes them, and DexSync copies
 * them to clients. Initialise must run before EnsureLoaded or RecordMoon, because it sets the file
 * path and builds the entries.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using Pokemoons;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

// Counts Pokemon that were on the ship and got despawned at the end of the round as released.
// Only the host counts them; the counts are written to the dex file when the game saves.
[HarmonyPatch(typeof(RoundManager), nameof(RoundManager.DespawnPropsAtEndOfRound))]
static class DexReleasePatch
{
    /// <summary>
    /// Runs before the game's despawn and snapshots the Pokemon in the ship room whose network
    /// objects are live, so the postfix can tell which ones the despawn removed; Harmony hands
    /// __state from this prefix to the postfix.
    /// </summary>
    [HarmonyPrefix]
    static void BeforeDespawn(out List<TrackedPokemon> __state)
    {
        // A null state tells the postfix there is nothing to count, which is what clients get.
        __state = null;

        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
        {
            return;
        }

        __state = new List<TrackedPokemon>();

        foreach (PokemonProp pokemon in UnityEngine.Object.FindObjectsOfType<PokemonProp>())
        {
            // Requiring IsSpawned here leaves out objects that were already gone, so they can't be
            // counted as released by this despawn.
            if (pokemon.isInShipRoom && pokemon.NetworkObject != null && pokemon.NetworkObject.IsSpawned && DexData.TryGetDexNumber(pokemon, out int dexNumber))
            {
                // The dex number and shiny flag are captured now, while the prop still exists;
                // only the NetworkObject is checked after the despawn.
                __state.Add(new TrackedPokemon { networkObject = pokemon.NetworkObject, pokemon = new KeyValuePair<int, bool>(dexNumber, pokemon.IsShiny) });
            }
        }
    }

    [HarmonyPostfix]
    static void AfterDespawn(List<TrackedPokemon> __state)
    {
        if (__state == null)
        {
            return;
        }

        List<KeyValuePair<int, bool>> released = new List<KeyValuePair<int, bool>>();

        foreach (TrackedPokemon tracked in __state)
        {
            // A destroyed Unity object compares equal to null. A Pokemon that is still spawned
            // afterwards was kept, so it isn't counted. For example, with three snapshotted and
            // two despawned, two are released.
            if (tracked.networkObject == null || !tracked.networkObject.IsSpawned)
            {
                released.Add(tracked.pokemon);
            }
        }

        // An empty list still goes through EnsureLoaded, but Add then returns without marking
        // anything unsaved or syncing.
        DexData.AddReleased(released);
    }

    /// <summary>
    /// The pair's key is the dex number and its value is the shiny flag, the same shape that
    /// DexData.Add takes.
    /// </summary>
    internal class TrackedPokemon
    {
        public KeyValuePair<int, bool> pokemon;
        public NetworkObject networkObject;
    }

}

// Writes the dex counts whenever the game saves the ship's items or resets its saved values.
[HarmonyPatch(typeof(GameNetworkManager))]
static class DexSavePatch
{
    /// <summary>
    /// A postfix, so the dex file is written only after the game has saved the ship's items.
    /// </summary>
    [HarmonyPatch("SaveItemsInShip")]
    [HarmonyPostfix]
    static void AfterSaveItems()
    {
        Commit();
    }

    /// <summary>
    /// Counts added since the last save are also written on this reset path.
    /// </summary>
    [HarmonyPatch(nameof(GameNetworkManager.ResetSavedGameValues))]
    [HarmonyPostfix]
    static void AfterReset()
    {
        Commit();
    }

    /// <summary>
    /// Clients only hold copies of the host's counts, so only the host writes the file.
    /// </summary>
    static void Commit()
    {
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
        {
            DexData.Commit();
        }
    }
}

// When the game deletes a save file, the matching dex file is deleted with it.
[HarmonyPatch(typeof(ES3), nameof(ES3.DeleteFile), typeof(string))]
static class DexDeletePatch
{
    [HarmonyPostfix]
    static void AfterDelete(string filePath)
    {
        // Only files with the game's save prefix are handled. Dex files themselves are skipped,
        // because deleting one below calls this postfix again. For example, "LCSaveFile1" maps to
        // "LCSaveFile1_Pokemoons.es3".
        if (string.IsNullOrEmpty(filePath) || !filePath.StartsWith("LCSaveFile") || filePath.EndsWith(DexData.FileSuffix))
        {
            return;
        }

        string dexPath = filePath + DexData.FileSuffix;

        // A save that never had any counts has no dex file, so nothing is deleted for it.
        if (ES3.FileExists(dexPath))
        {
            ES3.DeleteFile(dexPath);
        }
    }

}

// Pokemon sold at the company desk are counted as sold.
[HarmonyPatch(typeof(DepositItemsDesk), nameof(DepositItemsDesk.SellItemsOnServer))]
static class DexSellPatch
{
    /// <summary>
    /// Shared between the prefix and postfix of a single sale; the postfix clears it again after
    /// use.
    /// </summary>
    static readonly List<KeyValuePair<int, bool>> _pending = new List<KeyValuePair<int, bool>>();

    [HarmonyPrefix]
    static void BeforeSell(DepositItemsDesk __instance)
    {
        // Cleared first, so an early return (on a client) leaves nothing from an earlier sale for
        // the postfix to add.
        _pending.Clear();

        if (!__instance.IsServer || __instance.itemsOnCounter == null)
        {
            return;
        }

        foreach (GrabbableObject item in __instance.itemsOnCounter)
        {
            // TryGetDexNumber succeeds only for a PokemonProp, so the cast below can't fail.
            if (DexData.TryGetDexNumber(item, out int dexNumber))
            {
                _pending.Add(new KeyValuePair<int, bool>(dexNumber, ((PokemonProp)item).IsShiny));
            }
        }
    }

    /// <summary>
    /// Counted after the game's sale code has run.
    /// </summary>
    [HarmonyPostfix]
    static void AfterSell()
    {
        DexData.AddSold(_pending);
        _pending.Clear();
    }

}

/// <summary>
/// Sets up the dex each time a RoundManager starts.
/// </summary>
[HarmonyPatch(typeof(RoundManager))]
static class RoundManagerPatches
{
    [HarmonyPatch("Start")]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Low)]
    public static void AfterStart()
    {
        // Initialise goes first: it sets the dex file path from the current save name and clears
        // per-save state, and both the load and the estimates depend on that.
        DexData.Initialise();
        // The handlers are registered before any request is sent, so the host's reply to the
        // request below has a handler.
        DexSync.Register();

        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
        {
            // The host reads its counts from the dex file. A client asks the host instead, and the
            // reply arrives in OnCounts.
            DexData.EnsureLoaded();
        }
        else
        {
            DexSync.RequestFromHost();
        }

        // Estimates are made on the host and on clients alike.
        DexSpawnTables.EstimateAll();
    }

}

/// <summary>
/// Fills in every moon's spawn estimates when a round manager starts.
/// </summary>
static class DexSpawnTables
{
    // Estimates each moon's spawn chances from its loot table, with the LethalQuantities preset applied when there is one.
    public static void EstimateAll()
    {
        // With no StartOfRound instance or level list, nothing is estimated.
        SelectableLevel[] levels = StartOfRound.Instance?.levels;
    
        if (levels == null)
        {
            return;
        }
    
        int tables = 0;
    
        foreach (SelectableLevel level in levels)
        {
            if (level == null || level.spawnableScrap == null)
            {
                continue;
            }
    
            try
            {
                List<SpawnableItemWithRarity> table = level.spawnableScrap;
    
                if (LQCompat.Enabled)
                {
                    // A null from TryApplyPreset (no preset, no scrap set, or a failed read) keeps
                    // the level's own table.
                    table = LQCompat.TryApplyPreset(level, table) ?? table;
                }
    
                // false marks this as an estimate, so moons whose actual roll has already been
                // recorded are left alone.
                DexData.RecordMoon(level.PlanetName, SpawnWeights.Preview(level, table), false);
                tables++;
            }
            catch (Exception)
            {
                // One bad moon is logged and skipped without stopping the others; the logged total
                // counts only the successes.
                Plugin.logger.LogWarning("Dex: invalid loot table for '" + level.PlanetName + "'");
            }
        }
    
        Plugin.logger.LogInfo($"Dex: estimated loot tables for {tables} moons.");
    }

}

namespace Pokemoons
{
    /// <summary>
    /// SpawnWeight and SpawnChance are keyed by moon name and filled by RecordMoon.
    /// </summary>
    public class DexEntry
    {
        public string Name { get; set; }

        public int DexNumber { get; set; }

        public Dictionary<string, int> SpawnWeight { get; set; } = new Dictionary<string, int>();

        public Dictionary<string, float> SpawnChance { get; set; } = new Dictionary<string, float>();
    }

    // The dex entries with their spawn chances per moon, and the sold and released counts of the current save.
    public static class DexData
    {
        /// <summary>
        /// The save file that the current counts were loaded from, or null when none has been
        /// loaded. EnsureLoaded and Commit compare it against _savedFilePath.
        /// </summary>
        static string _loadedPath;
        /// <summary>
        /// True between an Add and the next successful Commit.
        /// </summary>
        static bool _unsaved;

        public static void Initialise()
        {
            // The counts are kept in a file next to the current save file.
            _savedFilePath = GameNetworkManager.Instance.currentSaveFileName + FileSuffix;

            ObservedMoons.Clear();
            // Clearing this makes the next EnsureLoaded read from the file again, even for the
            // same save. Until then, the counts are zeroed.
            _loadedPath = null;
            SetCounts(null, null, null, null);
            NewEntryPopup.Reset();

            // Entries are built once per game process. The per-save state above is reset on every
            // call.
            if (_initialised)
            {
                return;
            }

            // All 151, so the book has every entry whether or not it's been found.
            // Dex numbers are list position + 1.
            for (int i = 0; i < PokemonList.Gen1PokemonNames.Count; i++)
            {
                // The first name gets dex number 1, which is index 0 in the count arrays.
                DexEntries[PokemonList.Gen1PokemonNames[i]] = new DexEntry { Name = PokemonList.Gen1PokemonNames[i], DexNumber = i + 1 };
            }

            _initialised = true;
        }

        public static Dictionary<string, DexEntry> DexEntries { get; set; } = new Dictionary<string, DexEntry>();

        static bool _initialised = false;
        public static readonly HashSet<string> ObservedMoons = new HashSet<string>();

        // Each Pokemon's weight in the moon's loot table, and its share of the table's total weight. Entries with a rarity of 0 or less are skipped.
        //
        // Once a moon's actual roll has been recorded, the moon is observed and estimates no longer overwrite it.
        public static void RecordMoon(string moon, IEnumerable<SpawnableItemWithRarity> table, bool observed)
        {
            // An estimate for a moon that is already observed is dropped, but an observed roll is
            // recorded every time. Before Initialise nothing is recorded.
            if (!_initialised || string.IsNullOrEmpty(moon) || table == null || !observed && ObservedMoons.Contains(moon))
            {
                return;
            }

            if (observed)
            {
                ObservedMoons.Add(moon);
            }

            Dictionary<string, int> weights = new Dictionary<string, int>();
            // The total covers every positively weighted item, not only Pokemon, so each chance is
            // a share of the whole table.
            int total = 0;

            foreach (SpawnableItemWithRarity entry in table)
            {
                if (entry == null || entry.spawnableItem == null || entry.rarity <= 0)
                {
                    continue;
                }

                total += entry.rarity;
                string name = entry.spawnableItem.name;

                // Items are matched to entries by asset name, and a Pokemon listed more than once
                // has its weights summed.
                if (DexEntries.ContainsKey(name))
                {
                    weights.TryGetValue(name, out int existing);
                    weights[name] = existing + entry.rarity;
                }
            }

            foreach (DexEntry entry in DexEntries.Values)
            {
                if (weights.TryGetValue(entry.Name, out int weight))
                {
                    entry.SpawnWeight[moon] = weight;
                    // For example, a weight of 20 out of a total of 100 gives 0.2. The total is
                    // positive whenever a weight exists, and the float cast prevents integer
                    // division.
                    entry.SpawnChance[moon] = (float)weight / total;
                }
                else
                {
                    // Pokemon that aren't in this table lose any old figures for the moon.
                    entry.SpawnWeight.Remove(moon);
                    entry.SpawnChance.Remove(moon);
                }
            }
        }



        // The Pokemon a held item is, if it is one with an entry in the book.
        public static bool TryGetDexNumber(GrabbableObject item, out int dexNumber)
        {
            dexNumber = 0;

            // Looked up by the item's asset name, the same key that RecordMoon uses.
            if (item is PokemonProp && item.itemProperties != null && DexEntries.TryGetValue(item.itemProperties.name, out DexEntry entry))
            {
                dexNumber = entry.DexNumber;
                return true;
            }

            return false;
        }



        // Sold and released counts, normal and shiny, each indexed by dex number - 1.
        public const string FileSuffix = "_Pokemoons.es3";

        /// <summary>
        /// Each key holds one int array in the dex file.
        /// </summary>
        const string SoldKey = "DexSold";
        const string SoldShinyKey = "DexSoldShiny";
        const string ReleasedKey = "DexReleased";
        const string ReleasedShinyKey = "DexReleasedShiny";

        static string _savedFilePath;

        /// <summary>
        /// These four arrays are replaced as a whole by SetCounts, and their length matches the
        /// Pokemon list.
        /// </summary>
        public static int[] Sold = new int[PokemonList.Gen1PokemonNames.Count];
        public static int[] SoldShiny = new int[PokemonList.Gen1PokemonNames.Count];
        public static int[] Released = new int[PokemonList.Gen1PokemonNames.Count];
        public static int[] ReleasedShiny = new int[PokemonList.Gen1PokemonNames.Count];

        // Collected per index: sold or released, summed with what's on the ship right now.
        public static void GetFound(out int[] found, out int[] foundShiny, out int[] onShip)
        {
            int listSize = PokemonList.Gen1PokemonNames.Count;
            found = new int[listSize];
            foundShiny = new int[listSize];
            onShip = new int[listSize];

            for (int i = 0; i < listSize; i++)
            {
                // found counts shiny catches as well; foundShiny is the shiny subset.
                found[i] = Sold[i] + SoldShiny[i] + Released[i] + ReleasedShiny[i];
                foundShiny[i] = SoldShiny[i] + ReleasedShiny[i];
            }

            // Pokemon on the ship are counted live on each call and are not stored. For example, 2
            // sold plus 1 shiny released plus 1 normal on the ship gives found 4, foundShiny 1 and
            // onShip 1.
            foreach (PokemonProp pokemon in UnityEngine.Object.FindObjectsOfType<PokemonProp>())
            {
                if (pokemon.isInShipRoom && TryGetDexNumber(pokemon, out int dexNumber))
                {
                    found[dexNumber - 1]++;
                    onShip[dexNumber - 1]++;

                    if (pokemon.IsShiny)
                    {
                        foundShiny[dexNumber - 1]++;
                    }
                }
            }
        }

        // A missing key loads as an empty array.
        static int[] LoadKey(string key)
        {
            // Fit pads the empty default out to all zeros.
            return ES3.Load<int[]>(key, _savedFilePath, new int[0]);
        }

        // Loads the counts once per save file.
        public static void EnsureLoaded()
        {
            // For the same file, the in-memory counts are kept, including any that haven't been
            // saved yet.
            if (_loadedPath == _savedFilePath)
            {
                return;
            }

            _loadedPath = _savedFilePath;
            _unsaved = false;
            SetCounts(LoadKey(SoldKey), LoadKey(SoldShinyKey), LoadKey(ReleasedKey), LoadKey(ReleasedShinyKey));
        }

        public static void AddSold(List<KeyValuePair<int, bool>> pokemon)
        {
            // This makes sure the counts being incremented belong to the current save file.
            EnsureLoaded();
            Add(pokemon, Sold, SoldShiny);
        }

        public static void AddReleased(List<KeyValuePair<int, bool>> pokemon)
        {
            EnsureLoaded();
            Add(pokemon, Released, ReleasedShiny);
        }

        static void Add(List<KeyValuePair<int, bool>> pokemon, int[] normal, int[] shiny)
        {
            if (pokemon.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<int, bool> entry in pokemon)
            {
                (entry.Value ? shiny : normal)[entry.Key - 1]++;
            }

            // Written by the next save, and sent to the clients now.
            _unsaved = true;
            DexSync.SendToClients();
        }

        // Called on the game's own save path.
        public static void Commit()
        {
            // Skips when nothing is new, or when the counts in memory were loaded for a different
            // save than the current path, so one save's counts aren't written into another save's
            // file.
            if (!_unsaved || _loadedPath != _savedFilePath)
            {
                return;
            }

            ES3.Save(SoldKey, Sold, _savedFilePath);
            ES3.Save(SoldShinyKey, SoldShiny, _savedFilePath);
            ES3.Save(ReleasedKey, Released, _savedFilePath);
            ES3.Save(ReleasedShinyKey, ReleasedShiny, _savedFilePath);
            _unsaved = false;
        }

        // Each array is fitted to the length of the Pokemon list; a null array becomes all zeros.
        public static void SetCounts(int[] sold, int[] soldShiny, int[] released, int[] releasedShiny)
        {
            Sold = Fit(sold);
            SoldShiny = Fit(soldShiny);
            Released = Fit(released);
            ReleasedShiny = Fit(releasedShiny);
        }

        static int[] Fit(int[] source)
        {
            int[] fitted = new int[PokemonList.Gen1PokemonNames.Count];

            if (source != null)
            {
                // A longer source is cut off at the list length, and a shorter one leaves the
                // remaining entries at zero. For example, a source of length 3 fills indices 0 to
                // 2.
                Array.Copy(source, fitted, Mathf.Min(fitted.Length, source.Length));
            }

            return fitted;
        }

    }

    // Keeps a client's sold/released/shiny counts in step with the host's.
    // Registered from RoundManagerPatches.AfterStart.
    public static class DexSync
    {
        /// <summary>
        /// These names must match on host and clients.
        /// </summary>
        const string CountsMessage = "Pokemoons.DexCounts";
        const string RequestMessage = "Pokemoons.DexRequest";

        public static void Register()
        {
            NetworkManager network = NetworkManager.Singleton;
            CustomMessagingManager messaging = network?.CustomMessagingManager;

            if (messaging == null)
            {
                return;
            }

            // Every peer registers both handlers; each handler checks whether it is running on the
            // host or a client.
            messaging.RegisterNamedMessageHandler(RequestMessage, OnRequest);
            messaging.RegisterNamedMessageHandler(CountsMessage, OnCounts);
        }

        public static void RequestFromHost()
        {
            NetworkManager network = NetworkManager.Singleton;

            if (network == null || network.IsServer)
            {
                return;
            }

            using FastBufferWriter writer = new FastBufferWriter(1, Allocator.Temp);
            // The request carries no data, so one placeholder byte is written.
            byte dummy = 0;
            writer.WriteValueSafe(in dummy);

            network.CustomMessagingManager.SendNamedMessage(RequestMessage, NetworkManager.ServerClientId, writer);
        }

        public static void SendToClients()
        {
            NetworkManager network = NetworkManager.Singleton;

            if (network == null || !network.IsServer)
            {
                return;
            }

            // The host is skipped because its own arrays are the source.
            foreach (ulong clientId in network.ConnectedClientsIds)
            {
                if (clientId != NetworkManager.ServerClientId)
                {
                    Send(clientId);
                }
            }
        }

        static void Send(ulong clientId)
        {
            NetworkManager network = NetworkManager.Singleton;

            if (network == null)
            {
                return;
            }

            int size = 32 + 4 * DexData.Sold.Length * 4;

            using FastBufferWriter writer = new FastBufferWriter(size, Allocator.Temp);
            // The write order must match the order in which OnCounts reads the arrays.
            writer.WriteValueSafe(DexData.Sold);
            writer.WriteValueSafe(DexData.SoldShiny);
            writer.WriteValueSafe(DexData.Released);
            writer.WriteValueSafe(DexData.ReleasedShiny);

            // Fragmented delivery allows the message to be larger than one packet; sequenced
            // delivery keeps the updates in order.
            network.CustomMessagingManager.SendNamedMessage(CountsMessage, clientId, writer, NetworkDelivery.ReliableFragmentedSequenced);
        }

        static void OnRequest(ulong senderClientId, FastBufferReader reader)
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
            {
                return;
            }

            // Loads first, so a request that arrives before the host has loaded is answered with
            // the file's counts.
            DexData.EnsureLoaded();
            Send(senderClientId);
        }

        static void OnCounts(ulong senderClientId, FastBufferReader reader)
        {
            if (NetworkManager.Singleton == null || NetworkManager.Singleton.IsServer)
            {
                return;
            }

            reader.ReadValueSafe(out int[] sold);
            reader.ReadValueSafe(out int[] soldShiny);
            reader.ReadValueSafe(out int[] released);
            reader.ReadValueSafe(out int[] releasedShiny);

            // SetCounts fits the received lengths to the list. Clients never Commit, so these
            // counts are only shown.
            DexData.SetCounts(sold, soldShiny, released, releasedShiny);
        }
    }
}
