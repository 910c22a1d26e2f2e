// Stand-in for LethalQuantities, the mod that sets each moon's scrap by preset: its presets, keyed by a moon's id.
using System;
using System.Collections.Generic;
using LethalQuantities.Json;
using LethalQuantities.Objects;

namespace LethalQuantities
{
    public class Plugin
    {
        public static Plugin INSTANCE;

        private readonly Dictionary<Guid, LevelPreset> presets = new Dictionary<Guid, LevelPreset>();
    }
}

namespace LethalQuantities.Json
{
    /// <summary>A preset's value, and whether the preset sets it at all.</summary>
    public class PresetValue<T>
    {
        public bool set;
        public T value;
    }
}

namespace LethalQuantities.Objects
{
    public class LevelPreset
    {
        public PresetValue<Dictionary<Item, LevelPresetItem>> scrap = new PresetValue<Dictionary<Item, LevelPresetItem>>();
    }

    public class LevelPresetItem
    {
        public PresetValue<int> rarity = new PresetValue<int>();
    }

    public static class SelectableLevelCache
    {
        static readonly Dictionary<SelectableLevel, Guid> _ids = new Dictionary<SelectableLevel, Guid>();

        public static Guid getGuid(SelectableLevel level)
        {
            if (!_ids.TryGetValue(level, out Guid id))
            {
                _ids[level] = id = Guid.NewGuid();
            }
            return id;
        }
    }
}
