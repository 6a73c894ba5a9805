// Stand-in for XNA's Microsoft.Xna.Framework on the phone: the app package's files (TitleContainer).
using System;
using System.IO;

namespace Microsoft.Xna.Framework
{
    public static class TitleContainer
    {
        /// <summary>A file of the app package, by its path in the package: the app's install folder
        /// here (the folder the app's assemblies run from).</summary>
        public static Stream OpenStream(string name)
        {
            if (Path.IsPathRooted(name)) throw new ArgumentException("The path must be relative to the app package.", nameof(name));
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, name));
        }
    }
}
