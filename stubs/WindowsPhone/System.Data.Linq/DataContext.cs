// Stand-in for System.Data.Linq.DataContext on the phone: a database kept as one file of the isolated store.
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace System.Data.Linq
{
    /// <summary>
    /// Keeps the database as JSON text in one isolated-store file, not the SQL Server Compact file
    /// the phone uses, and has no DeleteDatabase, which LINQ to SQL's DataContext offers.
    /// </summary>
    public class DataContext : IDisposable
    {
        // Every context reads the file when a query runs and writes it on submit, so short-lived
        // contexts and a long-lived one see each other's rows.
        private static readonly object FileLock = new object();

        private readonly string _fileName;
        private readonly Dictionary<Type, ITrackedTable> _tables = new Dictionary<Type, ITrackedTable>();
        private bool _disposed;

        public DataContext(string fileOrConnection)
        {
            // Only the form "isostore:/name" is understood; a connection string such as "Data
            // Source=isostore:/name.sdf", which the phone accepts, is used whole as the file name
            // here.
            _fileName = fileOrConnection.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase)
                            ? fileOrConnection.Substring("isostore:".Length).TrimStart('/')
                            : fileOrConnection;
            foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                    field.SetValue(this, GetTable(field.FieldType.GetGenericArguments()[0]));
            }
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return (Table<TEntity>)GetTable(typeof(TEntity));
        }

        public bool DatabaseExists()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.FileExists(_fileName);
        }

        public void CreateDatabase()
        {
            lock (FileLock)
            {
                if (DatabaseExists())
                    throw new InvalidOperationException("The database " + _fileName + " already exists.");
                var database = new DatabaseFile();
                foreach (var type in _tables.Keys)
                    database.Tables[EntityMapping.Get(type).TableName] = new List<Dictionary<string, JsonElement>>();
                Write(database);
            }
        }

        public void SubmitChanges()
        {
            CheckNotDisposed();
            if (!_tables.Values.Any(table => table.HasChanges))
                return;
            lock (FileLock)
            {
                var database = Read();
                // Everything is checked before anything is written, so a refused submit changes nothing.
                foreach (var table in _tables.Values)
                    table.Check(database);
                foreach (var table in _tables.Values)
                    table.Apply(database);
                Write(database);
            }
            foreach (var table in _tables.Values)
                table.AcceptChanges();
        }

        public void Dispose()
        {
            _disposed = true;
        }

        internal List<Dictionary<string, JsonElement>> ReadRows(string tableName)
        {
            CheckNotDisposed();
            lock (FileLock)
                return Rows(Read(), tableName);
        }

        internal int ReadSchemaVersion()
        {
            lock (FileLock)
                return Read().SchemaVersion;
        }

        internal void UpdateSchema(int schemaVersion, IEnumerable<Type> newTables)
        {
            lock (FileLock)
            {
                var database = Read();
                database.SchemaVersion = schemaVersion;
                foreach (var type in newTables)
                {
                    var name = EntityMapping.Get(type).TableName;
                    if (!database.Tables.ContainsKey(name))
                        database.Tables[name] = new List<Dictionary<string, JsonElement>>();
                }
                Write(database);
            }
        }

        internal static List<Dictionary<string, JsonElement>> Rows(DatabaseFile database, string tableName)
        {
            List<Dictionary<string, JsonElement>> rows;
            if (!database.Tables.TryGetValue(tableName, out rows))
                throw new InvalidOperationException("The table " + tableName + " does not exist.");
            return rows;
        }

        private ITrackedTable GetTable(Type type)
        {
            ITrackedTable table;
            if (!_tables.TryGetValue(type, out table))
            {
                table = (ITrackedTable)Activator.CreateInstance(typeof(Table<>).MakeGenericType(type),
                                                                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
                _tables[type] = table;
            }
            return table;
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        private DatabaseFile Read()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(_fileName))
                    throw new InvalidOperationException("The database file " + _fileName + " cannot be found.");
                using (var stream = store.OpenFile(_fileName, FileMode.Open, FileAccess.Read))
                    return JsonSerializer.Deserialize<DatabaseFile>(stream);
            }
        }

        private void Write(DatabaseFile database)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(_fileName, FileMode.Create, FileAccess.Write))
                JsonSerializer.Serialize(stream, database);
        }
    }

    internal sealed class DatabaseFile
    {
        public int SchemaVersion { get; set; }

        public long RowVersion { get; set; }

        public Dictionary<string, List<Dictionary<string, JsonElement>>> Tables { get; set; } = new Dictionary<string, List<Dictionary<string, JsonElement>>>();
    }
}
