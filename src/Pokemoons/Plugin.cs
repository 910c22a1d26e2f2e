/*
 * Entry point loaded by BepInEx. Awake runs the assembly's RuntimeInitializeOnLoadMethod methods
 * by hand, binds the config entries, loads the asset bundle and one item for each Gen 1 name, and
 * then applies the Harmony patches. NewEntryPatch hooks the player's SetItemInElevator so that
 * items newly dropped into the ship room reach NewEntryPopup.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;

namespace Pokemoons
{
    /// <summary>
    /// LethalLib is required; LethalQuantities is optional and, if present, loads first.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    [BepInDependency("evaisa.lethallib")]
    [BepInDependency("LethalQuantities", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string modGUID = "taldarix.pokemoons";
        public const string modName = "PokeMoons";
        public const string modVersion = "1.0.0";
        
        public static Plugin Instance;
        public static BepInEx.Logging.ManualLogSource logger;

        public static ConfigEntry<float> PokemonCryVolume;

        private void Awake()
        {
            Instance = this;
            logger = Logger;
            
            // Some scripts use Unity's RuntimeInitializeOnLoadMethod rather than Awake.
            // Scripts don't work in bundles, so we need to run these ourselves.
            var asm = Assembly.GetExecutingAssembly();
            foreach (var script in asm.GetTypes())
            {
                // Only non-public methods are scanned, and each marked one is invoked with no
                // instance and no arguments.
                foreach (var method in script.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).Length > 0)
                    {
                        method.Invoke(null, null);
                    }
                }
            }

            // Config entries are bound before the Pokemon are loaded.
            ShinySystem.Init(Config);
            PokedexCommand.Init(Config);
            NewEntryPopup.Init(Config);

            // A shared setting from 0 to 1 for pick-up cries, bound here with the others before
            // the bundle loads.
            PokemonCryVolume = Config.Bind(
                "Sounds",
                "PokemonCryVolume",
                0.4f,
                new ConfigDescription(
                    "Volume of each Pokemon's cry when picked up.",
                    new AcceptableValueRange<float>(0f, 1f)));

            string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            SpawnWeights.Init(Config, assemblyLocation);

            // The bundle is read from a file named "pokemoons" beside the plugin DLL.
            AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(assemblyLocation, "pokemoons"));

            // Without the bundle, Awake returns before loading any Pokemon or applying the
            // patches, so the pop-up hook never runs.
            if (bundle == null)
            {
                logger.LogError("Bundle Not Found");
                return;
            }
            PokemonItemLoader loader = new PokemonItemLoader(bundle);

            foreach (string name in PokemonList.Gen1PokemonNames)
            {
                loader.LoadPokemon(name);
            }

            // This applies every Harmony patch in the assembly, including NewEntryPatch.
            new Harmony(modGUID).PatchAll(Assembly.GetExecutingAssembly());

            logger.LogInfo($"Plugin {modGUID} is loaded!");
        }
    }
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SetItemInElevator))]
    internal static class NewEntryPatch
    {
        // Runs when an item is dropped into the ship room; items that were
        // already in the ship are skipped.
        [HarmonyPrefix]
        private static void Prefix(bool droppedInShipRoom, GrabbableObject gObject)
        {
            // As a prefix, this reads isInShipRoom before the patched method runs, so only items
            // that were not yet in the ship room count.
            if (droppedInShipRoom && gObject != null && !gObject.isInShipRoom)
            {
                // Errors are logged and swallowed so that the game's own method still runs.
                try
                {
                    NewEntryPopup.OnArriving(gObject);
                }
                catch (Exception e)
                {
                    Plugin.logger.LogWarning("Pokedex: new entry check failed: " + e.Message);
                }
            }
        }
    }
}
