/*
 * Keeps one lazily created data context and an observable list of Tile entities loaded from it.
 * Each add or remove on that list is queued in the database and submitted at once. Reading Tiles
 * creates the context through DC and then walks the phone's active shell tiles. Each tile's ID is
 * a Guid carried as the whole query of its navigation URI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using SuperBrowser.Data;
using SuperBrowser.Data.Entities;
using Microsoft.Phone.Shell;

namespace TilesCommon
{
    public static class TilesStore
    {
        private static DBDataContext _dc;
        public static DBDataContext DC
        {
            get
            {
                if (_dc == null)
                {
                    _dc = new DBDataContext();
                }
                return _dc;
            }
        }
        private static ObservableCollection<Tile> _tiles;
        public static ObservableCollection<Tile> Tiles
        {
            get
            {
                if (_tiles == null)
                {
                    // The list is filled once from the table, so later database changes do not
                    // show up in it.
                    _tiles = new ObservableCollection<Tile>(DC.Tiles);
                    SetAllIsPinned();
                    // The handler is attached after the initial fill, so the loaded rows are not
                    // inserted again.
                    _tiles.CollectionChanged += (sender, args) =>
                    {
                        // A Replace supplies both lists, so it queues an insert and a delete
                        // before the one submit.
                        if (args.NewItems != null)
                        {
                            DC.Tiles.InsertAllOnSubmit(args.NewItems.Cast<Tile>());
                        }
                        if (args.OldItems != null)
                        {
                            DC.Tiles.DeleteAllOnSubmit(args.OldItems.Cast<Tile>());
                        }
                        SubmitChanges();
                    };
                }
                return _tiles;
            }
        }

        public static void SetAllIsPinned()
        {
            var pinnedTilesIds = from tile in GetTiles()
                                    select GetTileID(tile);
            // ToList forces the deferred query to run over every active tile.
            pinnedTilesIds.ToList();
        }

        public static void SubmitChanges()
        {
            // This reads the backing field, so DC or Tiles must have been accessed first.
            _dc.SubmitChanges();
        }

        public static IEnumerable<ShellTile> GetTiles()
        {
            return ShellTile.ActiveTiles;
        }

        public static Guid GetTileID(ShellTile tile)
        {
            // Relative URIs skip parsing and return Guid.Empty.
            if (tile.NavigationUri.IsAbsoluteUri)
            {
                // Any exception from UriBuilder is swallowed, and the method falls through to
                // Guid.Empty.
                try
                {
                    UriBuilder uriBuilder = new UriBuilder(tile.NavigationUri);
                    Guid id;
                    // The whole query string after its '?' must parse as a Guid; any extra
                    // parameter fails and yields Guid.Empty.
                    if (Guid.TryParse(uriBuilder.Query.TrimStart('?'), out id))
                    {
                        return id;
                    }
                }
                catch
                {
                }
            }

            return Guid.Empty;
        }
    }
}
