using System.Linq;
using Microsoft.Phone.Shell;

namespace SuperBrowser.Data
{
    public partial class SurfCubeSettings
    {
        /// <summary>
        /// Drops the tile groups whose Start tile the user has unpinned, so the same tabs can be
        /// pinned again.
        /// </summary>
        public void TileGroup_CheckConsistency()
        {
            var pinnedUris = ShellTile.ActiveTiles.Select(tile => tile.NavigationUri.OriginalString).ToList();
            using (var ctx = new DBDataContext())
            {
                ctx.Tiles.DeleteAllOnSubmit(ctx.Tiles.Where(tile => !pinnedUris.Contains("/MainPage.xaml?GroupID=" + tile.GroupID)));
                ctx.SubmitChanges();
            }
        }
    }
}
