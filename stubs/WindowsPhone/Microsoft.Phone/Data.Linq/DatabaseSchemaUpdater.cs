// Stand-in for Microsoft.Phone.Data.Linq's DatabaseSchemaUpdater: the schema version and added tables of the database file.
using System;
using System.Collections.Generic;
using System.Data.Linq;

namespace Microsoft.Phone.Data.Linq
{
    public static class Extensions
    {
        public static DatabaseSchemaUpdater CreateDatabaseSchemaUpdater(this DataContext dataContext)
        {
            return new DatabaseSchemaUpdater(dataContext);
        }
    }

    public sealed class DatabaseSchemaUpdater
    {
        private readonly DataContext _context;
        private readonly List<Type> _newTables = new List<Type>();

        internal DatabaseSchemaUpdater(DataContext context)
        {
            _context = context;
            DatabaseSchemaVersion = context.ReadSchemaVersion();
        }

        public int DatabaseSchemaVersion { get; set; }

        /// <summary>
        /// Only tables; the phone's updater also adds columns and indexes.
        /// </summary>
        public void AddTable<T>()
        {
            _newTables.Add(typeof(T));
        }

        public void Execute()
        {
            _context.UpdateSchema(DatabaseSchemaVersion, _newTables);
            _newTables.Clear();
        }
    }
}
