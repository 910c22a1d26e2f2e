using LethalLib.Modules;
using UnityEngine;

namespace Pokemoons
{
    /// <summary>Loads each Pokemon's item out of the bundle and registers it as scrap.</summary>
    public class PokemonItemLoader
    {
        private const string ItemFolder = "Assets/Pokemons/Pokemons/";
        private const string SoundFolder = "Assets/Pokemons/Sounds/";

        private readonly AssetBundle _bundle;

        /// <summary>Keeps the bundle, and loads the sounds every Pokemon shares.</summary>
        public PokemonItemLoader(AssetBundle bundle)
        {
            _bundle = bundle;
            ShinySystem.LoadSound(bundle);
            NewEntryPopup.LoadSound(bundle);
        }

        /// <summary>
        /// Loads one species' item, binds its prefab's PokemonProp to it with the species' cry, and registers it.
        /// LethalLib gets it at rarity 0, so other mods see it while the moons' weights stay with SpawnWeights.
        /// </summary>
        public void LoadPokemon(string name)
        {
            Item item = _bundle.LoadAsset<Item>(ItemFolder + name + ".asset");
            if (item == null)
            {
                Plugin.logger.LogWarning($"No item for {name} in the bundle; it is skipped.");
                return;
            }

            PokemonProp prop = item.spawnPrefab.GetComponent<PokemonProp>();
            if (prop == null)
            {
                prop = item.spawnPrefab.AddComponent<PokemonProp>();
            }
            prop.itemProperties = item;
            prop.cry = _bundle.LoadAsset<AudioClip>(SoundFolder + name + ".ogg");

            NetworkPrefabs.RegisterNetworkPrefab(item.spawnPrefab);
            Items.RegisterScrap(item, 0, Levels.LevelTypes.All);
            SpawnWeights.RegisterItem(name, item);
        }
    }
}
