/*
 * Finds the moon names that LethalLevelLoader currently marks as route-locked or route-hidden,
 * except for a few that always stay named. Its types and properties are looked up by name through
 * Harmony's AccessTools, cached, and read by reflection. When the plugin is missing or a read
 * fails, an empty set comes back, and a failure disables any further tries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace Pokemoons
{
// Which moons LethalLevelLoader has locked or hidden on the moon list.
// Read off LethalLevelLoader's levels by reflection, without referencing its assembly; if that fails, every moon is named.
static class LLLCompat
    {
        /// <summary>
        /// The plugin key looked up in BepInEx's loaded plugins.
        /// </summary>
        const string Guid = "imabatby.lethallevelloader";

        // Moons that stay named even when they are locked or hidden.
        static readonly HashSet<string> AlwaysNamed = new HashSet<string> { "artifice", "embrion" };

        // Resolved on first use. Once a read has failed, it isn't tried again.
        static PropertyInfo _levels, _selectableLevel, _locked, _hidden;
        static bool _failed;

        public static bool Enabled => !_failed && Chainloader.PluginInfos.ContainsKey(Guid);

        public static HashSet<string> LockedMoons()
        {
            HashSet<string> moons = new HashSet<string>();

            if (!Enabled)
            {
                return moons;
            }

            try
            {
                // All four properties are resolved together. If any is missing, the exception goes
                // to the catch, which disables further reads.
                if (_levels == null)
                {
                    Type patched = AccessTools.TypeByName("LethalLevelLoader.PatchedContent");
                    Type extended = AccessTools.TypeByName("LethalLevelLoader.ExtendedLevel");

                    _levels = AccessTools.Property(patched, "ExtendedLevels");
                    _selectableLevel = AccessTools.Property(extended, "SelectableLevel");
                    _locked = AccessTools.Property(extended, "IsRouteLocked");
                    _hidden = AccessTools.Property(extended, "IsRouteHidden");

                    if (_levels == null || _selectableLevel == null || _locked == null || _hidden == null)
                    {
                        throw new MissingMemberException("LethalLevelLoader.ExtendedLevel", "IsRouteLocked / IsRouteHidden");
                    }
                }

                // ExtendedLevels is read as a static property, so there is no instance; a value
                // that isn't enumerable yields an empty set.
                if (!(_levels.GetValue(null) is System.Collections.IEnumerable levels))
                {
                    return moons;
                }

                foreach (object extended in levels)
                {
                    if (extended == null || (!(bool)_locked.GetValue(extended) && !(bool)_hidden.GetValue(extended)))
                    {
                        continue;
                    }

                    if (!(_selectableLevel.GetValue(extended) is SelectableLevel level) || string.IsNullOrEmpty(level.PlanetName))
                    {
                        continue;
                    }

                    // Names are passed through SpawnWeights.SimplifyMoon before they are checked
                    // against the lowercase set.
                    if (AlwaysNamed.Contains(SpawnWeights.SimplifyMoon(level.PlanetName)))
                    {
                        continue;
                    }

                    moons.Add(level.PlanetName);
                }
            }
            catch (Exception e)
            {
                // Moons collected before the failure are still returned below.
                _failed = true;

                Plugin.logger.LogWarning($"Pokedex: couldn't read LethalLevelLoader's locked moons ({e.GetType().Name}: {e.Message}). All moons will be named.");
            }

            return moons;
        }
    }
}
