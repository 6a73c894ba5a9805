// Stand-in for Microsoft.Phone.Shell's Start tiles (ShellTile, StandardTileData): kept for the run, each creation printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// There is no Update or Delete, unlike the phone's ShellTile, so a created tile stays for the
    /// run.
    /// </summary>
    public sealed class ShellTile
    {
        // The application's own tile always comes first, as on the phone.
        private static readonly List<ShellTile> Tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) };

        private ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        public Uri NavigationUri { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (Tiles) return Tiles.ToList(); }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            lock (Tiles)
            {
                if (Tiles.Any(tile => tile.NavigationUri == navigationUri))
                    throw new InvalidOperationException("A tile with this navigation URI is already pinned.");
                Tiles.Add(new ShellTile(navigationUri));
            }
            PhoneOutput.Print("ShellTile.Create " + navigationUri + initialData);
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }

        public override string ToString()
        {
            return Title == null ? "" : " Title=" + Title;
        }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }

        public string BackTitle { get; set; }

        public string BackContent { get; set; }

        public override string ToString()
        {
            return base.ToString() + (BackgroundImage == null ? "" : " BackgroundImage=" + BackgroundImage)
                   + (BackTitle == null ? "" : " BackTitle=" + BackTitle) + (BackContent == null ? "" : " BackContent=" + BackContent);
        }
    }
}
