using System.Data.Linq;
using Microsoft.Phone.Data.Linq;
using System;
using System.Linq;
using SuperBrowser.Data.Entities;
using SuperBrowser.Data.Legacy;
using Common;

namespace SuperBrowser.Data
{
    public class DBDataContext : DataContext
    {
        private const int EXPECTEDSCHEMAVERSION = 1;

        public Table<FavoritesEntry> Favorites;

        public Table<HistoryEntry> History;

        public Table<SpecialSiteEntry> SpecialSites;

        public Table<Tile> Tiles;

        /// <summary>
        /// the constructor, which uses the database file in isolated storage
        /// </summary>
        public DBDataContext()
            : base(@"isostore:/data.sdf")
        {
        }

        public static bool VerifyDatabase(bool allowChanges)
        {
            using DBDataContext db = new DBDataContext();
            // A new database is only created when allowChanges is true; otherwise a missing file
            // reports failure.
            if (!db.DatabaseExists())
            {
                if (allowChanges == false)
                    return false;

                // CreateDatabase builds every mapped table, so the null checks after it normally
                // find the tables present. The schema version is recorded as 1 for the new file.
                db.CreateDatabase();
                DatabaseSchemaUpdater dbUpdater = db.CreateDatabaseSchemaUpdater();
                dbUpdater.DatabaseSchemaVersion = EXPECTEDSCHEMAVERSION;
                if (db.GetTable<SpecialSiteEntry>() == null)
                    dbUpdater.AddTable<SpecialSiteEntry>();
                if (db.GetTable<Tile>() == null)
                    dbUpdater.AddTable<Tile>();
                dbUpdater.Execute();

                // process old database entries
                ProcessLegacyData();
            }
            else
            {
                DatabaseSchemaUpdater dbUpdater = db.CreateDatabaseSchemaUpdater();
                // Existing databases get the SpecialSites table added if absent; GetTable gives a
                // table for any mapped type, so only a query on it shows it missing. Tiles is not
                // checked on this path.
                try
                {
                    db.SpecialSites.Any();
                }
                catch (Exception)
                {
                    dbUpdater.AddTable<SpecialSiteEntry>();
                }
                dbUpdater.Execute();

                int schemaVersion = dbUpdater.DatabaseSchemaVersion;
                // A version mismatch is only rejected when changes are not allowed; with
                // allowChanges true it is accepted without migration.
                if (schemaVersion != EXPECTEDSCHEMAVERSION && allowChanges == false)
                    return false;
            }
            return true;
        }

        private static void ProcessLegacyData()
        {
            LegacyDataReader ldr = new LegacyDataReader();
            // Open tabs are cleared first so imported tabs replace any current list rather
            // than add to it.
            SurfCubeSettings.Instance.LastOpenTabs.Clear();
            SurfCubeSettings.Instance.LastActiveTab = null;
            ldr.ProcessLegacyData(LegacyReaderProcessData);
            // Legacy data is purged after import, so a second run finds nothing to import.
            ldr.PurgeLegacyData();
        }

        private static void LegacyReaderProcessData(LegacyDataType type, string name, string target, DateTime date)
        {
            // Legacy types not listed here are ignored.
            switch (type)
            {
                case LegacyDataType.Favorite:
                    SurfCubeSettings.Instance.Favorites_Add(new FavoritesEntry() { Name = name, Target = target });
                    break;
                case LegacyDataType.History:
                    SurfCubeSettings.Instance.History_Add(new HistoryEntry() { Name = name, Url = target, Date = date });
                    break;
                case LegacyDataType.Tab:
                    SurfCubeSettings.Instance.LastOpenTabs.Add(new TabEntry() { Name = name, Target = target });
                    break;
            }
        }
    }

}
