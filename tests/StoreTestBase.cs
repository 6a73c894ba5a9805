using System.IO.IsolatedStorage;
using SuperBrowser.Data;
using Xunit;

namespace Tests
{
    [CollectionDefinition("Store", DisableParallelization = true)]
    public class StoreCollection
    {
    }

    /// <summary>
    /// Each test starts from an empty isolated store, fresh settings and an empty database; the
    /// app's singleton lists are emptied through their public API.
    /// </summary>
    [Collection("Store")]
    public abstract class StoreTestBase
    {
        protected readonly IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();

        protected StoreTestBase()
        {
            foreach (var file in Store.GetFileNames("*"))
                Store.DeleteFile(file);
            IsolatedStorageSettings.Reload();
            DBDataContext.VerifyDatabase(true);
            Settings.HistoryEntries.Clear();
            Settings.FavoritesEntries.Clear();
        }

        protected static SurfCubeSettings Settings
        {
            get { return SurfCubeSettings.Instance; }
        }

        /// <summary>Writes the settings file and reads it again, as the next start of the app does.</summary>
        protected static void Restart()
        {
            ApplicationSettingHelper.Save();
            IsolatedStorageSettings.Reload();
        }
    }
}
