/*
 * Holds the browser's persisted state as one shared instance: the open tabs, the active tab and
 * the app start counter are kept in application settings, while history, favorites, per-site tab
 * options and tile groups are kept in the database through DBDataContext. History and favorites
 * are also mirrored in observable collections that load lazily on first access; each add or remove
 * changes the database row and the in-memory list in the same call, so the UI stays in step with
 * storage. LoadData fills the tab state and raises DataLoaded, and SaveData writes it back. Two
 * static helpers list isolated storage directories and files recursively.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using SuperBrowser.Data.Entities;

#region CODE

namespace SuperBrowser.Data
{
    public partial class SurfCubeSettings : EntityBase
    {
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor makes this the only
        /// instance, so every caller shares the same collections and counter flag.
        /// </summary>
        private static readonly SurfCubeSettings _instance = new SurfCubeSettings();

        public static SurfCubeSettings Instance
        {
            get { return _instance; }
        }

        private ObservableCollection<HistoryEntry> _historyEntries;

        public ObservableCollection<HistoryEntry> HistoryEntries
        {
            get
            {
                // The field is assigned before History_LoadAll runs, because that method reads
                // HistoryEntries again; with the field still null the getter would call itself
                // with no end.
                if (_historyEntries == null)
                {
                    _historyEntries = new ObservableCollection<HistoryEntry>();
                    History_LoadAll();
                }
                return _historyEntries;
            }
        }

        private ObservableCollection<FavoritesEntry> _favoritesEntries;

        public ObservableCollection<FavoritesEntry> FavoritesEntries
        {
            get
            {
                // Same order as HistoryEntries: the field is assigned first so Favorites_LoadAll
                // can reach it through the property without recursing.
                if (_favoritesEntries == null)
                {
                    _favoritesEntries = new ObservableCollection<FavoritesEntry>();
                    Favorites_LoadAll();
                }
                return _favoritesEntries;
            }
        }

        readonly List<TabEntry> _lastOpenTabs = new List<TabEntry>();

        public List<TabEntry> LastOpenTabs { get { return _lastOpenTabs; } }

        private TabEntry _lastActiveTab;
        public TabEntry LastActiveTab
        {
            get { return _lastActiveTab; }
            set { PropertySetter(ref _lastActiveTab, "LastActiveTab", value); }
        }

        private bool _isDataLoaded;

        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            set
            {
                PropertySetter(ref _isDataLoaded, "IsDataLoaded", value);
            }
        }

        /// <summary>
        /// Makes IncrementAppStartCounter count at most once for this instance, and so once per
        /// process, however often it is called.
        /// </summary>
        private bool _counterAlreadySet;

        private SurfCubeSettings()
        {
        }

        public event EventHandler<EventArgs> DataLoaded;

        protected void RaiseDataLoaded()
        {
            if (DataLoaded != null)
            {
                DataLoaded(this, new EventArgs());
            }
        }

        public void LoadData(bool tryLoadSessionData)
        {
            // If no tab state has been stored yet, a fresh ApplicationTabStateObject is used, so
            // the loop runs over its default Tabs.
            var settings = ApplicationSettingHelper.TryGetValueWithDefault(IsoStoreStrings.applicationTabStateKey, new ApplicationTabStateObject());

            LastOpenTabs.Clear();
            LastActiveTab = null;
            foreach (var entry in settings.Tabs)
            {
                // When session data is not wanted, each tab keeps its place in the list but loses
                // its back navigation history.
                if (!tryLoadSessionData)
                {
                    entry.TabBackHistory.Clear();
                }

                LastOpenTabs.Add(entry);
            }

            LastActiveTab = settings.ActiveTab;

            if (DBDataContext.VerifyDatabase(true))
            {
                using (var ctx = new DBDataContext())
                {
                }
            }

            // IsDataLoaded is set before DataLoaded is raised, so handlers that check the flag
            // already see true.
            IsDataLoaded = true;

            RaiseDataLoaded();
        }

        public void SaveData(bool saveSessionData, bool isInPrivateMode)
        {
            var state = new ApplicationTabStateObject();
            // In private mode the saved state keeps its defaults, which replaces any tabs stored
            // earlier rather than leaving them in place.
            if (!isInPrivateMode)
            {
                state.ActiveTab = LastActiveTab;
                state.Tabs = LastOpenTabs;
            }
            ApplicationSettingHelper.AddOrUpdateValue(IsoStoreStrings.applicationTabStateKey, state);
        }

        /// <summary>
        /// A caller may pass its own context to reuse it; the context is disposed here only if it
        /// was created here, so a passed-in context stays open.
        /// </summary>
        public void History_LoadAll(DBDataContext ctx = null)
        {
            var wasNull = false;
            if (ctx == null)
            {
                ctx = new DBDataContext();
                wasNull = true;
            }

            var unorderedHistory = (from entry in ctx.History select entry);

            HistoryEntries.Clear();
            // Newest first, so index 0 is the most recent visit and the last index is the oldest.
            foreach (var entry in unorderedHistory.OrderByDescending(e => e.Date))
            {
                HistoryEntries.Add(entry);
            }

            if (wasNull)
                ctx.Dispose();
        }

        public void History_Clear()
        {
            using (var ctx = new DBDataContext())
            {
                var q = from historyEntry in ctx.History
                        select historyEntry;

                // Deletes every history row in one submit, then empties the in-memory list to
                // match.
                ctx.History.DeleteAllOnSubmit(q);
                ctx.SubmitChanges();

                HistoryEntries.Clear();
            }
        }

        public void History_Add(HistoryEntry entry)
        {
            using (var ctx = new DBDataContext())
            {
                HistoryEntry oldHistoryEntry = null;
                var q = from e in ctx.History
                        where e.Url == entry.Url
                        select e;

                // Looks for an existing row with the same Url; if several match, the last one
                // returned is the one reused.
                if (q.Count() > 0)
                {
                    oldHistoryEntry = q.ToList().Last();
                }

                // The visible list is matched by Target, and any match is removed so the entry can
                // be put back at the top below.
                HistoryEntry listEntry = HistoryEntries.Where(e => e.Target == entry.Target).LastOrDefault();
                if (listEntry != null)
                    HistoryEntries.Remove(listEntry);

                // With no stored match, the new entry itself becomes the row to insert; otherwise
                // the stored row is refreshed and the passed entry is not stored.
                if (oldHistoryEntry == null)
                {
                    oldHistoryEntry = entry;
                    ctx.History.InsertOnSubmit(oldHistoryEntry);
                }

                oldHistoryEntry.Date = DateTime.Now;
                oldHistoryEntry.Name = entry.Name;

                HistoryEntries.Insert(0, oldHistoryEntry);

                // Caps the list at 100: after the insert at index 0, a count of 101 drops the item
                // at the end, which is the oldest, from both the list and the database.
                if (HistoryEntries.Count > 100)
                {
                    var itemToRemove = HistoryEntries[HistoryEntries.Count - 1];
                    // The item was loaded by a different context, so it is attached to this one
                    // before it can be marked for deletion.
                    ctx.History.Attach(itemToRemove);
                    ctx.History.DeleteOnSubmit(itemToRemove);
                    HistoryEntries.Remove(itemToRemove);
                }

                ctx.SubmitChanges();
            }
        }

        public void Favorites_LoadAll(DBDataContext ctx = null)
        {
            var wasNull = false;
            if (ctx == null)
            {
                ctx = new DBDataContext();
                wasNull = true;
            }

            var unorderedFavorite = (from entry in ctx.Favorites select entry);

            FavoritesEntries.Clear();
            // Sorted by lower-cased name so favorites appear in case-insensitive alphabetical
            // order.
            foreach (var entry in unorderedFavorite.OrderBy(e => e.Name.ToLower()))
            {
                FavoritesEntries.Add(entry);
            }

            if (wasNull)
                ctx.Dispose();
        }

        public void Favorites_Add(FavoritesEntry entry)
        {
            using (var ctx = new DBDataContext())
            {
                FavoritesEntry oldFavoritesEntry = null;
                var q = from e in ctx.Favorites
                        where e.Target == entry.Target
                        select e;

                // Favorites are matched by Target; the first stored match is reused instead of
                // inserting a second row.
                if (q.Count() > 0)
                {
                    oldFavoritesEntry = q.First();
                }

                FavoritesEntry listEntry = FavoritesEntries.Where(e => e.Target == entry.Target).LastOrDefault();
                if (listEntry != null)
                    FavoritesEntries.Remove(listEntry);

                if (oldFavoritesEntry == null)
                {
                    oldFavoritesEntry = entry;
                    ctx.Favorites.InsertOnSubmit(oldFavoritesEntry);
                }

                var lowName = entry.Name.ToLower();
                // Finds the sorted position by counting entries whose lower-cased name sorts
                // before the new one: with "alpha" and "delta" in the list, adding "Beta" counts 1
                // and inserts at index 1.
                var index = FavoritesEntries.Count(e => e.Name.ToLower().CompareTo(lowName) < 0);
                FavoritesEntries.Insert(index, oldFavoritesEntry);

                ctx.SubmitChanges();
            }
        }

        public void Favorites_Remove(FavoritesEntry entry)
        {
            using (var ctx = new DBDataContext())
            {
                FavoritesEntry oldFavoritesEntry = null;
                var q = from e in ctx.Favorites
                        where e.Target == entry.Target
                        select e;

                if (q.Count() > 0)
                {
                    oldFavoritesEntry = q.First();
                }

                FavoritesEntry listEntry = FavoritesEntries.Where(e => e.Target == entry.Target).LastOrDefault();
                if (listEntry != null)
                    FavoritesEntries.Remove(listEntry);

                // The row is deleted only if one with the same Target exists; the list entry is
                // removed either way when found.
                if (oldFavoritesEntry != null)
                    ctx.Favorites.DeleteOnSubmit(oldFavoritesEntry);

                ctx.SubmitChanges();
            }
        }

        public void Favorites_Update(FavoritesEntry entry)
        {
            using (var ctx = new DBDataContext())
            {
                FavoritesEntry oldFavoritesEntry = null;
                // The stored row is found by primary key, while the list entry below is found by
                // the Target of the passed entry; each one found takes the new Name and Target.
                var q = from e in ctx.Favorites
                        where e.PkID == entry.PkID
                        select e;

                if (q.Count() > 0)
                {
                    oldFavoritesEntry = q.First();
                }

                FavoritesEntry listEntry = FavoritesEntries.Where(e => e.Target == entry.Target).LastOrDefault();
                if (listEntry != null)
                {
                    listEntry.Name = entry.Name;
                    listEntry.Target = entry.Target;
                }
                if (oldFavoritesEntry != null)
                {
                    oldFavoritesEntry.Name = entry.Name;
                    oldFavoritesEntry.Target = entry.Target;
                }
                ctx.SubmitChanges();
            }
        }

        public TabManagementOptions TabManagementOptions_GetOptionForPage(Uri uri)
        {
            // Stays at Default when the database check fails.
            TabManagementOptions retval = TabManagementOptions.Default;
            if (DBDataContext.VerifyDatabase(true))
            {
                using (var ctx = new DBDataContext())
                {
                    DBDataContext.VerifyDatabase(true);
                    // The matching rows are pulled into memory before SingleOrDefault; no match
                    // gives the enum type's default value, and more than one match throws.
                    retval =
                        ctx.SpecialSites.Where(o => o.Url == uri.ToString())
                            .Select(o => o.TabManagementOption)
                            .ToList()
                            .SingleOrDefault();
                }
            }
            return retval;
        }

        public void TabManagementOptions_SetTabManagementOptions(SpecialSiteEntry entry)
        {
            if (DBDataContext.VerifyDatabase(true))
            {
                using (var ctx = new DBDataContext())
                {
                    var lastEntry =
                        ctx.SpecialSites.Where(o => o.Url == entry.Url).ToList().SingleOrDefault();
                    // Only non-default options are stored: setting Default deletes the site's row,
                    // any other option updates the existing row or inserts the passed entry.
                    if (entry.TabManagementOption == TabManagementOptions.Default)
                    {
                        if (lastEntry != null)
                        {
                            ctx.SpecialSites.DeleteOnSubmit(lastEntry);
                        }
                    }
                    else if (lastEntry != null)
                    {
                        lastEntry.TabManagementOption = entry.TabManagementOption;
                    }
                    else
                    {
                        ctx.SpecialSites.InsertOnSubmit(entry);
                    }
                    ctx.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Walks the directory tree depth first and returns paths relative to the pattern's
        /// directory, each parent followed by its descendants.
        /// </summary>
        public static List<string> GetAllDirectories(string pattern, IsolatedStorageFile storeFile)
        {
            string pathPattern = Path.GetDirectoryName(pattern);
            if (pathPattern != "") pathPattern += "/";
            var dirs = new List<string>(storeFile.GetDirectoryNames(pattern));
            for (int i = 0, count = dirs.Count; i < count; ++i)
            {
                string newPattern = dirs[i] + "/";
                // Recurses into each child and prefixes the results with its name: for root
                // directories "a" and "b", where "a" holds "c", the result is "a", "a/c", "b".
                var dirs2 = GetAllDirectories(pathPattern + newPattern + "*", storeFile);
                for (int j = 0; j < dirs2.Count; ++j) dirs2[j] = newPattern + dirs2[j];
                dirs.InsertRange(i + 1, dirs2);
                // Moves the index and the bound past the inserted descendants so only the
                // directories at this level are expanded here.
                i += dirs2.Count;
                count += dirs2.Count;
            }
            return dirs;
        }

        /// <summary>
        /// Collects files matching the pattern at the top level, then the same file name pattern in
        /// every directory of the whole store; for "*.txt" the results include "x.txt" and
        /// "a/c/y.txt".
        /// </summary>
        public static List<string> GetAllFiles(string pattern, IsolatedStorageFile storeFile)
        {
            string filePattern = Path.GetFileName(pattern);
            var files = new List<string>(storeFile.GetFileNames(pattern));
            foreach (var dir in GetAllDirectories("*", storeFile))
                foreach (var file in storeFile.GetFileNames(dir + "/" + filePattern))
                    files.Add(dir + "/" + file);
            return files;
        }

        public bool TileGroup_Add(string groupID, List<string> urls)
        {
            if (DBDataContext.VerifyDatabase(true))
            {
                using (var ctx = new DBDataContext())
                {
                    // TileGroup_CheckConsistency is called before the existing groups are read.
                    TileGroup_CheckConsistency();

                    var q = ctx.Tiles.GroupBy(tile => tile.GroupID, tile => tile.URL);
                    bool addNewTile = true;
                    foreach (var grp in q)
                    {
                        var oldGroup = grp.ToList();
                        // A group counts as a duplicate when it has as many URLs as the new list
                        // and none outside it: a stored group {a, b} matches urls [b, a], so
                        // nothing is added.
                        if (oldGroup.Count == urls.Count &&
                            grp.Except(urls).Count() == 0)
                        {
                            addNewTile = false;
                            break;
                        }
                    }

                    if (addNewTile)
                    {
                        // Each URL becomes its own Tile row sharing the given group ID, and all of
                        // them are written in one submit.
                        foreach (var url in urls)
                        {
                            ctx.Tiles.InsertOnSubmit(new Tile
                                                         {
                                                             GroupID = groupID,
                                                             URL = url,
                                                         });
                        }
                        ctx.SubmitChanges();
                    }
                }
            }
            return true;
        }

        public List<string> TileGroup_GetGroupURLs(string groupID)
        {
            List<string> urls = new List<string>();
            if (DBDataContext.VerifyDatabase(true))
            {
                using (var ctx = new DBDataContext())
                {
                    // Returns the group's URLs, or an empty list when the database check fails or
                    // the group has no tiles.
                    urls = (from tile in ctx.Tiles
                            where tile.GroupID == groupID
                            select tile.URL).ToList();
                }
            }
            return urls;
        }

        public int IncrementAppStartCounter()
        {
            // The stored counter starts at 0 when no value has been saved.
            int counter = ApplicationSettingHelper.TryGetValueWithDefault(IsoStoreStrings.applicationStartCounterKey, 0);
            if (_counterAlreadySet)
                return counter;

            // On the first call the stored value is increased and saved, so the first launch
            // returns 1; later calls in the same process return the saved value unchanged.
            counter++;
            ApplicationSettingHelper.AddOrUpdateValue(IsoStoreStrings.applicationStartCounterKey, counter);
            _counterAlreadySet = true;

            return counter;
        }
    }
}

#endregion
