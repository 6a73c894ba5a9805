// Stand-in for Silverlight's IsolatedStorageSettings: the application settings, kept in a file of the isolated store.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;

[assembly: InternalsVisibleTo("Tests")]

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        // As on the phone: a line naming the stored types, then the settings as DataContract XML.
        private const string FileName = "__ApplicationSettings";

        private static IsolatedStorageSettings _applicationSettings;

        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return;
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                {
                    var types = reader.ReadLine().Split('\t', StringSplitOptions.RemoveEmptyEntries).Select(name => Type.GetType(name, true));
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>), types);
                    _settings = (Dictionary<string, object>)serializer.ReadObject(XmlReader.Create(reader));
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings()); }
        }

        /// <summary>Forgets the loaded settings, so the next use reads the file as a new start does.</summary>
        internal static void Reload()
        {
            _applicationSettings = null;
        }

        public object this[string key]
        {
            get { return _settings[key]; }
            set { _settings[key] = value; }
        }

        public bool Contains(string key)
        {
            return _settings.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _settings.Add(key, value);
        }

        /// <summary>
        /// Only this call writes the file in this stub; Silverlight also saves the application
        /// settings itself when the application exits.
        /// </summary>
        public void Save()
        {
            var types = _settings.Values.Where(value => value != null).Select(value => value.GetType()).Distinct().ToList();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
            {
                writer.WriteLine(string.Join("\t", types.Select(type => type.AssemblyQualifiedName)));
                using (var xml = XmlWriter.Create(writer))
                    new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(xml, _settings);
            }
        }
    }
}
