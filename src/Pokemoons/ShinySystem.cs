using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace Pokemoons
{
    /// <summary>
    /// The shiny roll, its settings, and its sound.
    /// </summary>
    public static class ShinySystem
    {
        /// <summary>The prefab to look for in the bundle when you're swapping in your own.</summary>
        public const string ShinyModelName = "PokemonShinyModel";

        /// <summary>
        /// These stay null until Init runs, so every property below throws if it is read before
        /// Init.
        /// </summary>
        private static ConfigEntry<int>   _oneIn;
        private static ConfigEntry<bool>  _sparkles;
        private static ConfigEntry<float> _sparkleAmount;
        private static ConfigEntry<float> _soundVolume;
        private static ConfigEntry<float> _soundDelay;

        /// <summary>Where the shiny sound lives in the bundle.</summary>
        public const string SoundPath = "Assets/Pokemons/Sounds/shiny.ogg";

        /// <summary>The extra sound a shiny makes on pick-up, alongside the species' own cry.</summary>
        public static AudioClip ShinyClip { get; private set; }

        /// <summary>Whether shinies show a sparkle.</summary>
        public static bool Sparkles => _sparkles.Value;

        /// <summary>The sparkle-rate multiplier (1 = default).</summary>
        public static float SparkleAmount => _sparkleAmount.Value;

        /// <summary>How loud the shiny sound plays.</summary>
        public static float SoundVolume => _soundVolume.Value;

        /// <summary>Seconds into the pick-up before the shiny sound plays (0 = with the cry).</summary>
        public static float SoundDelay => _soundDelay.Value;

        /// <summary>Registers the settings. Call once from the plugin's Awake.</summary>
        public static void Init(ConfigFile config)
        {
            // The range tops out at 100000, and 0 turns shinies off entirely (see RollShiny).
            _oneIn = config.Bind("Shiny", "ShinyChance", 30,
                new ConfigDescription("1 in this many Pokemon are shiny. 0 disables shinies.",
                    new AcceptableValueRange<int>(0, 100000)));

            _sparkles = config.Bind("Shiny", "SparkleEffectEnabled", true,
                "Show a sparkle effect on shiny Pokemon.");

            _sparkleAmount = config.Bind("Shiny", "SparkleAmount", 1f,
                new ConfigDescription(
                    "Sparkle rate multiplier (1 = default, 0.5 = half, 2 = double).",
                    new AcceptableValueRange<float>(0f, 4f)));

            _soundVolume = config.Bind("Shiny", "ShinySoundVolume", 1f,
                new ConfigDescription(
                    "Volume of the extra sound a shiny plays when picked up (0 to 1).",
                    new AcceptableValueRange<float>(0f, 1f)));

            _soundDelay = config.Bind("Shiny", "ShinySoundDelay", 0f,
                new ConfigDescription(
                    "Seconds after pick-up until the shiny sound plays. 0 = at the same time as the cry.",
                    new AcceptableValueRange<float>(0f, 5f)));

            Plugin.logger.LogInfo($"Shiny system ready (1 in {_oneIn.Value}).");
        }

        /// <summary>Pulls the shiny sound out of the asset bundle, if it's there.</summary>
        public static void LoadSound(AssetBundle bundle)
        {
            // When the clip is not in the bundle, LoadAsset returns null and ShinyClip stays null,
            // so whatever plays it must cope with a missing clip.
            ShinyClip = bundle.LoadAsset<AudioClip>(SoundPath);
        }

        /// <summary>True when this one should be a shiny.</summary>
        public static bool RollShiny()
        {
            int n = _oneIn.Value;
            // Random.Range with ints leaves out the upper bound, so this picks from 0 to n-1 and
            // hits with a chance of 1/n. The default 30 gives 1 in 30, and 1 makes every one
            // shiny. The n > 0 test comes first so that 0 never reaches Range(0, 0).
            return n > 0 && Random.Range(0, n) == 0;
        }
    }
}
