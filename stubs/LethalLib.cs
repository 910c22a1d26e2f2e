// Stand-in for LethalLib, the library mods add items through: its network prefab list and its scrap, which it
// puts into every moon's pool at the registered rarity once the game has set its moons up.
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        static readonly List<GameObject> _prefabs = new List<GameObject>();

        public static void RegisterNetworkPrefab(GameObject prefab)
        {
            _prefabs.Add(prefab);
        }
    }

    public static class Levels
    {
        public enum LevelTypes
        {
            All = -1
        }
    }

    public static class Items
    {
        static readonly List<SpawnableItemWithRarity> _scrap = new List<SpawnableItemWithRarity>();

        public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags)
        {
            _scrap.Add(new SpawnableItemWithRarity(spawnableItem, rarity));
        }

        /// <summary>Where LethalLib hooks the game's set-up of its moons; the host calls it then.</summary>
        public static void AddToLevels(IEnumerable<SelectableLevel> levels)
        {
            foreach (SelectableLevel level in levels)
            {
                foreach (SpawnableItemWithRarity scrap in _scrap)
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(scrap.spawnableItem, scrap.rarity));
                }
            }
        }
    }
}

namespace LethalLib.Extras
{
    // The plug-in imports this namespace but calls nothing in it; this keeps the import resolvable.
    internal static class Namespace
    {
    }
}
