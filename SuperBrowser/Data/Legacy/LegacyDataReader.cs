/*
 * Reads tabs, history and bookmarks from three binary-XML files in the app's isolated storage and
 * hands each record to a caller's callback, and can delete those files. ProcessLegacyData drives
 * the reads through the static Load, which turns a missing or unreadable file into the supplied
 * null value instead of throwing. The callback receives the record kind, title, address and a
 * time, and the caller decides what to do with them. PurgeLegacyData is independent of the reads
 * and runs only when called.
 */
using System;
using Common;
using My3DBrowser.Model;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Xml;

namespace SuperBrowser.Data.Legacy
{
    public class LegacyDataReader
    {
        /// <summary>
        /// Good old stuff
        /// </summary>
        private const string APPHISTORYFILENAME = "history.xml";

        /// <summary>
        /// Good old stuff
        /// </summary>
        private const string APPFAVORITESFILENAME = "favorites.xml";

        /// <summary>
        /// Good old stuff
        /// </summary>
        private const string APPSETTINGSFILENAME = "appsettings.xml";

        /// <summary>
        /// Sections run in a fixed order, tabs, then history, then favorites, each in its own try
        /// block: an exception from one record, including one thrown by the callback, ends that
        /// section after the records already passed on, and the next section still runs. Tabs and
        /// favorites carry no stored time, so DateTime.Now is passed for them.
        /// </summary>
        public void ProcessLegacyData(Action<LegacyDataType, string, string, DateTime> callback)
        {
            // Load tabs (url, title)
            try
            {
                var appSettings = Load<SessionStateObject>(APPSETTINGSFILENAME, null);
                if (appSettings != null && appSettings.LastOpenTabs != null)
                {
                    foreach (TabEntry entry in appSettings.LastOpenTabs)
                        callback(LegacyDataType.Tab, entry.Name, entry.Target, DateTime.Now);
                }
            }
            catch (Exception) { }

            // Next history
            try
            {
                var history = Load<HistoryListStateObject>(APPHISTORYFILENAME, null);
                if (history != null)
                {
                    // Each history Uri is passed as OriginalString, the text it was built from,
                    // rather than a normalized form.
                    foreach (HistoryEntry entry in history.Entries)
                        callback(LegacyDataType.History, entry.Name, entry.Target.OriginalString, entry.Date);
                }
            }
            catch (Exception) { }

            // Next bookmarks
            try
            {
                var favorites = Load<FavoritesListStateObject>(APPFAVORITESFILENAME, null);
                if (favorites != null)
                {
                    foreach (FavoritesEntry entry in favorites.Entries)
                        callback(LegacyDataType.Favorite, entry.Name, entry.Target, DateTime.Now);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deletes settings, history and favorites in that order; a file that is missing is
        /// skipped, as the phone's store throws on deleting it.
        /// </summary>
        public void PurgeLegacyData()
        {
            using (var isoFileStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFileStorage.FileExists(LegacyDataReader.APPSETTINGSFILENAME))
                    isoFileStorage.DeleteFile(LegacyDataReader.APPSETTINGSFILENAME);
                if (isoFileStorage.FileExists(LegacyDataReader.APPHISTORYFILENAME))
                    isoFileStorage.DeleteFile(LegacyDataReader.APPHISTORYFILENAME);
                if (isoFileStorage.FileExists(LegacyDataReader.APPFAVORITESFILENAME))
                    isoFileStorage.DeleteFile(LegacyDataReader.APPFAVORITESFILENAME);
            }
        }

        /// <summary>
        /// Returns nullValue when the file does not exist or when opening or deserializing it
        /// throws for any reason, so callers test the result rather than catch.
        /// </summary>
        public static T Load<T>(string fileName, T nullValue)
        {
            try
            {
                using (IsolatedStorageFile isoFileStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!isoFileStorage.FileExists(fileName))
                        return nullValue;

                    using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream(fileName, System.IO.FileMode.Open, isoFileStorage))
                    {
                        // The files are read as .NET binary XML, not text XML, with quotas at
                        // their maximum so large files are not rejected for size.
                        XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(isoFileStream, XmlDictionaryReaderQuotas.Max);
                        DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                        return (T)serializer.ReadObject(reader);
                    }
                }
            }
            catch (Exception)
            {
                return nullValue;
            }
        }
    }
}
