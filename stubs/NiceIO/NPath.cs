// Stand-in for the NiceIO path library, which is not served as a package: only the members this project uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NiceIO
{
    public class NPath : IEquatable<NPath>
    {
        readonly string _path;

        public NPath(string path)
        {
            _path = path;
        }

        public static implicit operator NPath(string path) => path == null ? null : new NPath(path);

        public static implicit operator string(NPath path) => path?._path;

        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(_path);

        public bool HasExtension(string extension) =>
            string.Equals(Path.GetExtension(_path), "." + extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Compares the raw strings; NiceIO compares normalized path parts, so here differing
        /// separators make paths unequal.
        /// </summary>
        public bool Equals(NPath other) => other is not null && _path == other._path;

        public override bool Equals(object obj) => Equals(obj as NPath);

        public override int GetHashCode() => _path.GetHashCode();

        public override string ToString() => _path;
    }

    public static class NPathExtensions
    {
        public static IEnumerable<string> ToStringPaths(this IEnumerable<NPath> paths) => paths.Select(path => path.ToString());
    }
}
