// Stand-in for the OtherLoader mod: not OtherLoader, only the call that src/ makes. It keeps each
// registration for the host to read; loading the asset bundles themselves is engine work, not done
// here: the host puts the bundle's items into IM.OD.
using System.Collections.Generic;

namespace OtherLoader
{
    public static class OtherLoader
    {
        /// <summary>[host] Each registration: folder, guid, then the dependency, first, any-order and
        /// last bundle lists.</summary>
        public static readonly List<string[]> DirectLoads = new List<string[]>();

        public static void RegisterDirectLoad(string folderPath, string guid, string dependancy, string loadFirst, string loadAny, string loadLast)
            => DirectLoads.Add(new[] { folderPath, guid, dependancy, loadFirst, loadAny, loadLast });
    }
}
