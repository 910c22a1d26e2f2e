// Stand-in for LethalLevelLoader, the mod that manages the moon list: each moon's level, and whether its route is
// locked or hidden.
using System.Collections.Generic;

namespace LethalLevelLoader
{
    public class ExtendedLevel
    {
        public SelectableLevel SelectableLevel { get; set; }
        public bool IsRouteLocked { get; set; }
        public bool IsRouteHidden { get; set; }
    }

    public static class PatchedContent
    {
        public static List<ExtendedLevel> ExtendedLevels { get; } = new List<ExtendedLevel>();
    }
}
