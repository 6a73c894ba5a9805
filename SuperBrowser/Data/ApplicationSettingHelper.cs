/*
 * Wraps the platform's isolated-storage application settings with typed reads that fall back to a
 * default, insert-or-replace writes that report whether anything changed, a key check and an
 * explicit save, which is what writes the settings to storage.
 */
namespace SuperBrowser.Data
{
    using System.IO.IsolatedStorage;

    public static class ApplicationSettingHelper
    {
        public static TValue TryGetValueWithDefault<TValue>(string key, TValue defaultValue)
        {
            TValue result = defaultValue;
            if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
            {
                object test = IsolatedStorageSettings.ApplicationSettings[key];
                // A stored value of another type, or a stored null, fails this test, so the
                // default is returned.
                if (test is TValue)
                {
                    result = (TValue)test;
                }
            }

            return result;
        }

        public static bool AddOrUpdateValue(string key, object value)
        {
            bool valueChanged = false;
            if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
            {
                // This compares object references, so a boxed value equal to the stored one still
                // counts as a change, e.g. storing 5 over a stored 5 returns true.
                if (IsolatedStorageSettings.ApplicationSettings[key] != value)
                {
                    IsolatedStorageSettings.ApplicationSettings[key] = value;
                    valueChanged = true;
                }
            }
            else
            {
                IsolatedStorageSettings.ApplicationSettings.Add(key, value);
                valueChanged = true;
            }

            return valueChanged;
        }

        public static bool HasStoredValue(string key)
        {
            return IsolatedStorageSettings.ApplicationSettings.Contains(key);
        } 

        public static void Save()
        {
            IsolatedStorageSettings.ApplicationSettings.Save();
        }       
    }
}
