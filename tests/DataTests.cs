/*
 * Tests the data layer through Settings: favourites, history, per-site link options, saved tabs,
 * tile groups, the import of older XML files, and the database's creation and schema version. Each
 * test writes through Settings methods, then reads back either the lists held in memory or, after
 * a LoadAll call, what the database holds, so both paths are checked. Store gives direct access to
 * isolated storage files, and Restart sits between saving and loading to show what survives a new
 * start. EntityTests checks change notification on a single entity without any storage.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Microsoft.Phone.Data.Linq;
using Microsoft.Phone.Shell;
using SuperBrowser.Data;
using SuperBrowser.Data.Entities;
using Xunit;
using Model = My3DBrowser.Model;

namespace Tests
{
    public class DataTests : StoreTestBase
    {
        [Fact]
        public void FavouritesStaySortedWithoutDuplicatesAndAreUpdatedAndRemoved()
        {
            // Added out of order and with one address twice. The list comes back sorted by name
            // with case ignored (apple, Banana, cherry), and the duplicate address is not added.
            Settings.Favorites_Add(FavoritesEntry.Create("http://c.example/", "cherry"));
            Settings.Favorites_Add(FavoritesEntry.Create("http://a.example/", "apple"));
            Settings.Favorites_Add(FavoritesEntry.Create("http://b.example/", "Banana"));
            Settings.Favorites_Add(FavoritesEntry.Create("http://a.example/", "apple"));
            Assert.Equal(new[] { "apple", "Banana", "cherry" }, FavouriteNames(false));
            // The same order comes back after reloading from the database, so the sorting and the
            // duplicate check also hold in storage.
            Assert.Equal(new[] { "apple", "Banana", "cherry" }, FavouriteNames(true));

            var edited = Settings.FavoritesEntries[1]; // edited as the form does: name and address
            (edited.Name, edited.Target) = ("Blueberry", "http://blueberry.example/");
            Settings.Favorites_Update(edited);
            // Removal matches on the address alone, since the entry passed has an empty name.
            Settings.Favorites_Remove(FavoritesEntry.Create("http://c.example/", ""));
            // Blueberry keeps the second place, and the list still has two entries, so the update
            // replaced the entry instead of adding one.
            Assert.Equal(new[] { "apple", "Blueberry" }, FavouriteNames(false));
            Assert.Equal(new[] { "apple", "Blueberry" }, FavouriteNames(true));
            Assert.Equal("http://blueberry.example/", Settings.FavoritesEntries[1].Target);
        }

        [Fact]
        public void HistoryKeepsTheNewestHundredNewestFirstAndIsCleared()
        {
            // 102 additions in all: site0 to site100, then site1's address again under the name
            // "again".
            for (int i = 0; i <= 100; i++)
                Settings.History_Add(new HistoryEntry { Target = new Uri("http://site" + i + ".example/"), Name = "site" + i });
            Settings.History_Add(new HistoryEntry { Target = new Uri("http://site1.example/"), Name = "again" });

            // The checks run on what History_LoadAll reads back: 100 entries, newest first, with
            // site0, the oldest, gone.
            Settings.History_LoadAll();
            Assert.Equal(100, Settings.HistoryEntries.Count);
            Assert.Equal(new[] { "again", "site100", "site99" }, Settings.HistoryEntries.Take(3).Select(e => e.Name));
            Assert.DoesNotContain(Settings.HistoryEntries, e => e.Name == "site0");

            Settings.History_Clear();
            Settings.History_LoadAll();
            Assert.Empty(Settings.HistoryEntries);
        }

        [Fact]
        public void LinkOptionIsKeptPerSiteAndTheDefaultDeletesIt()
        {
            var site = new Uri("http://news.example/");
            Settings.TabManagementOptions_SetTabManagementOptions(SpecialSiteEntry.Create(site, TabManagementOptions.AlwaysOpenInNewTab));
            // A second option for the same site replaces the first instead of adding a row.
            Settings.TabManagementOptions_SetTabManagementOptions(SpecialSiteEntry.Create(site, TabManagementOptions.AlwaysOpenInBackgroundTab));
            Assert.Equal(TabManagementOptions.AlwaysOpenInBackgroundTab, Settings.TabManagementOptions_GetOptionForPage(site));
            // A site that has no stored entry gets Default.
            Assert.Equal(TabManagementOptions.Default, Settings.TabManagementOptions_GetOptionForPage(new Uri("http://other.example/")));

            // Setting Default deletes the site's row, which is checked directly in the
            // SpecialSites table.
            Settings.TabManagementOptions_SetTabManagementOptions(SpecialSiteEntry.Create(site, TabManagementOptions.Default));
            Assert.Equal(TabManagementOptions.Default, Settings.TabManagementOptions_GetOptionForPage(site));
            using (var ctx = new DBDataContext())
                Assert.Empty(ctx.SpecialSites);
        }

        [Fact]
        public void OpenTabsComeBackOnTheNextStartWithOrWithoutSessionData()
        {
            // Tab A gets one back-history entry and is made the active tab.
            var first = TabEntry.Create("http://a.example/", "A");
            first.TabBackHistory.Add(HistoryEntry.Create(new Uri("http://a.example/before")));
            Settings.LastOpenTabs.Add(first);
            Settings.LastOpenTabs.Add(TabEntry.Create("http://b.example/", "B"));
            Settings.LastActiveTab = first;
            // Saved with the session data; the second argument set to true later leaves nothing to
            // restore.
            Settings.SaveData(true, false);

            Restart();
            // After a restart, the tab order, the active tab (matched by TabID) and A's back
            // history all come back.
            Settings.LoadData(true);
            Assert.Equal(new[] { "A", "B" }, Settings.LastOpenTabs.Select(t => t.Name));
            Assert.Equal(first.TabID, Settings.LastActiveTab.TabID);
            Assert.Equal("http://a.example/before", Settings.LastOpenTabs[0].TabBackHistory.Single().Url);

            // After the settings are reloaded, loading with false still gives both tabs but
            // without the back history.
            IsolatedStorageSettings.Reload();
            Settings.LoadData(false);
            Assert.Equal(2, Settings.LastOpenTabs.Count);
            Assert.Empty(Settings.LastOpenTabs[0].TabBackHistory);

            // With the second argument true, the next start finds neither open tabs nor an active
            // tab.
            Settings.SaveData(true, true);
            Restart();
            Settings.LoadData(true);
            Assert.Empty(Settings.LastOpenTabs);
            Assert.Null(Settings.LastActiveTab);
        }

        [Fact]
        public void TileGroupIsStoredUntilItsTileIsGone()
        {
            var urls = new List<string> { "http://a.example/", "http://b.example/" };
            var pinned = Guid.NewGuid().ToString();
            Settings.TileGroup_Add(pinned, urls);
            // The first group gets a tile whose link carries its ID after ?GroupID=.
            ShellTile.Create(new Uri("/MainPage.xaml?GroupID=" + pinned, UriKind.Relative), new StandardTileData());
            var samePinnedTabs = Guid.NewGuid().ToString();
            // The same addresses in another order under a new ID come back empty, while the pinned
            // group keeps its list in its own order.
            Settings.TileGroup_Add(samePinnedTabs, new List<string> { urls[1], urls[0] });
            Assert.Equal(urls, Settings.TileGroup_GetGroupURLs(pinned));
            Assert.Empty(Settings.TileGroup_GetGroupURLs(samePinnedTabs));

            // This group never got its tile (or the user unpinned it), so the same tabs can be pinned again.
            var unpinned = Guid.NewGuid().ToString();
            var again = Guid.NewGuid().ToString();
            Settings.TileGroup_Add(unpinned, new List<string> { "http://c.example/" });
            Settings.TileGroup_Add(again, new List<string> { "http://c.example/" });
            // The group without a tile comes back empty, and the later group gets the address.
            Assert.Empty(Settings.TileGroup_GetGroupURLs(unpinned));
            Assert.Equal(new[] { "http://c.example/" }, Settings.TileGroup_GetGroupURLs(again));
        }

        [Fact]
        public void ATileIdIsReadFromTheQueryOfItsLink()
        {
            var id = Guid.NewGuid();
            // The tile's link has only the Guid as its query, and GetTileID parses it back to the
            // same value.
            ShellTile.Create(new Uri("http://tiles.example/?" + id), new StandardTileData());
            Assert.Equal(id, TilesCommon.TilesStore.GetTileID(ShellTile.ActiveTiles.Last()));
        }

        [Fact]
        public void OldDataIsImportedOnTheFirstStartAndPurged()
        {
            // With the database file deleted, the next load is a first start.
            Store.DeleteFile("data.sdf");
            var history = new Model.HistoryListStateObject();
            history.Entries.Add(new Model.HistoryEntry { Name = "Old page", Target = new Uri("http://old.example/"), Date = DateTime.Now });
            var favorites = new Model.FavoritesListStateObject();
            favorites.Entries.Add(Model.FavoritesEntry.Create("http://fav.example/", "Old favourite"));
            var session = new Model.SessionStateObject();
            session.LastOpenTabs.Add(Model.TabEntry.Create("http://tab.example/", "Old tab"));
            // The old state objects are written as binary XML under the file names that the import
            // reads.
            WriteLegacy("history.xml", history);
            WriteLegacy("favorites.xml", favorites);
            WriteLegacy("appsettings.xml", session);

            // One load imports history, favourites and tabs into the database, and afterwards no
            // .xml file is left.
            Settings.LoadData(true);
            Settings.History_LoadAll();
            Assert.Equal("http://old.example/", Settings.HistoryEntries.Single().Url);
            Assert.Equal(new[] { "Old favourite" }, FavouriteNames(true));
            Assert.Equal("http://tab.example/", Settings.LastOpenTabs.Single().Target);
            Assert.Empty(Store.GetFileNames("*.xml"));
        }

        [Fact]
        public void FeedbackIsOnForTheTrialUnlessAdsAreUnlocked()
        {
            // FeedbackHelper keeps its answer behind a private static isInitialized flag; setting
            // the flag to false through reflection makes the next read work the answer out again.
            var isInitialized = typeof(My3DBrowser.FeedbackHelper).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static);
            isInitialized.SetValue(null, false);
            Assert.True(My3DBrowser.FeedbackHelper.IsFeedbackEnabled);

            // Storing the special ad unlock key turns feedback off.
            ApplicationSettingHelper.AddOrUpdateValue(IsoStoreStrings.specialAdUnlockKey, true);
            isInitialized.SetValue(null, false);
            Assert.False(My3DBrowser.FeedbackHelper.IsFeedbackEnabled);
        }

        [Fact]
        public void DatabaseIsCreatedOnlyWhenAllowedAndItsVersionChecked()
        {
            Store.DeleteFile("data.sdf");
            // Without a database file, VerifyDatabase(false) returns false and creates nothing;
            // with true it creates the file at schema version 1.
            Assert.False(DBDataContext.VerifyDatabase(false));
            Assert.False(Store.FileExists("data.sdf"));

            Assert.True(DBDataContext.VerifyDatabase(true));
            var updater = new DBDataContext().CreateDatabaseSchemaUpdater();
            Assert.Equal(1, updater.DatabaseSchemaVersion);

            // With version 2 stamped on the file, the check that may not create fails, and the one
            // allowed to create returns true again.
            updater.DatabaseSchemaVersion = 2;
            updater.Execute();
            Assert.False(DBDataContext.VerifyDatabase(false));
            Assert.True(DBDataContext.VerifyDatabase(true));
        }

        [Fact]
        public void ADatabaseFromBeforeTheLinkOptionsGetsTheirTable()
        {
            Store.DeleteFile("data.sdf");
            // Creates data.sdf with only the three older tables. Setting a link option afterwards
            // must still store it and read it back.
            new DatabaseBeforeLinkOptions().CreateDatabase();
            var site = new Uri("http://news.example/");
            Settings.TabManagementOptions_SetTabManagementOptions(SpecialSiteEntry.Create(site, TabManagementOptions.AlwaysOpenInNewTab));
            Assert.Equal(TabManagementOptions.AlwaysOpenInNewTab, Settings.TabManagementOptions_GetOptionForPage(site));
        }

        /// <summary>
        /// A mapping with just the Favorites, History and Tiles tables, at isostore:/data.sdf, the
        /// file the other tests delete.
        /// </summary>
        private class DatabaseBeforeLinkOptions : DataContext
        {
            public Table<FavoritesEntry> Favorites;
            public Table<HistoryEntry> History;
            public Table<Tile> Tiles;

            public DatabaseBeforeLinkOptions() : base("isostore:/data.sdf") { }
        }

        /// <summary>
        /// Favourite names in list order, taken from memory or, when fromDatabase is true, after
        /// reloading from storage.
        /// </summary>
        private static string[] FavouriteNames(bool fromDatabase)
        {
            if (fromDatabase)
                Settings.Favorites_LoadAll();
            return Settings.FavoritesEntries.Select(e => e.Name).ToArray();
        }

        /// <summary>
        /// Creates the file in the test store and writes value into it as binary XML.
        /// </summary>
        private void WriteLegacy<T>(string fileName, T value)
        {
            using (var stream = Store.CreateFile(fileName))
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                new DataContractSerializer(typeof(T)).WriteObject(writer, value);
        }
    }

    public class EntityTests
    {
        [Fact]
        public void EntitiesNotifyOnlyRealChanges()
        {
            // Option and TabManagementOption carry one value. Only the first set changes it, which
            // raises PropertyChanging once for Option and PropertyChanged for both names. The two
            // later sets repeat the value and raise nothing.
            var entry = new SpecialSiteEntry();
            var changing = new List<string>();
            var changed = new List<string>();
            entry.PropertyChanging += (sender, e) => changing.Add(e.PropertyName);
            entry.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            entry.Option = (int)TabManagementOptions.AlwaysOpenInNewTab;
            entry.TabManagementOption = TabManagementOptions.AlwaysOpenInNewTab;
            entry.Option = (int)TabManagementOptions.AlwaysOpenInNewTab;

            Assert.Equal(new[] { "Option" }, changing);
            Assert.Equal(new[] { "Option", "TabManagementOption" }, changed);
            Assert.Equal(TabManagementOptions.AlwaysOpenInNewTab, entry.TabManagementOption);
        }
    }
}
