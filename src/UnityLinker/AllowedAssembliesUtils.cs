/*
 * Returns the first allowed path whose file name, without its extension, equals the name exactly.
 * The file must be a .winmd for Windows Runtime names and a .dll or .exe otherwise; null if none.
 */
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Unity.Linker
{
    static class AllowedAssembliesUtils
    {
        public static NPath ResolveName(IEnumerable<NPath> allowed, string name, bool isWindowsRuntime)
        {
            return allowed.FirstOrDefault(path => path.FileNameWithoutExtension == name &&
                (isWindowsRuntime ? path.HasExtension("winmd") : path.HasExtension("dll") || path.HasExtension("exe")));
        }
    }
}
