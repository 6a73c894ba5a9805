// Stand-in for LINQ to SQL's attribute mapping: an entity's table and [Column] properties, turned into stored rows and back.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace System.Data.Linq
{
    internal sealed class EntityMapping
    {
        private static readonly ConcurrentDictionary<Type, EntityMapping> Mappings = new ConcurrentDictionary<Type, EntityMapping>();

        private readonly List<KeyValuePair<PropertyInfo, ColumnAttribute>> _columns;
        private readonly PropertyInfo _key;
        private readonly PropertyInfo _version;

        private EntityMapping(Type type)
        {
            var table = type.GetCustomAttribute<TableAttribute>();
            if (table == null)
                throw new InvalidOperationException("The type " + type.Name + " is not mapped as a table.");
            TableName = table.Name ?? type.Name;
            // Properties without [Column] are not stored.
            _columns = (from property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        let column = property.GetCustomAttribute<ColumnAttribute>()
                        where column != null
                        select new KeyValuePair<PropertyInfo, ColumnAttribute>(property, column)).ToList();
            // Exactly one primary-key column is required here, or Single throws; LINQ to SQL also
            // accepts composite keys, and tables without a key for reading.
            _key = _columns.Single(c => c.Value.IsPrimaryKey).Key;
            _version = _columns.Where(c => c.Value.IsVersion).Select(c => c.Key).SingleOrDefault();
        }

        public string TableName { get; private set; }

        public static EntityMapping Get(Type type)
        {
            return Mappings.GetOrAdd(type, t => new EntityMapping(t));
        }

        public Dictionary<string, JsonElement> ToRow(object entity)
        {
            return _columns.ToDictionary(c => c.Key.Name, c => ToJson(c.Key.GetValue(entity), c.Key.PropertyType));
        }

        public void Fill(object entity, Dictionary<string, JsonElement> row)
        {
            foreach (var column in _columns)
                column.Key.SetValue(entity, FromJson(row[column.Key.Name], column.Key.PropertyType));
        }

        public string KeyOf(Dictionary<string, JsonElement> row)
        {
            return row[_key.Name].GetRawText();
        }

        public string KeyOf(object entity)
        {
            return ToJson(_key.GetValue(entity), _key.PropertyType).GetRawText();
        }

        public bool IsChanged(object entity, Dictionary<string, JsonElement> original)
        {
            return ToRow(entity).Any(column => column.Value.GetRawText() != original[column.Key].GetRawText());
        }

        public void CheckNulls(object entity)
        {
            foreach (var column in _columns)
            {
                if ((!column.Value.CanBeNull || column.Value.IsPrimaryKey) && !column.Value.IsVersion && column.Key.GetValue(entity) == null)
                    throw new InvalidOperationException("The column " + TableName + "." + column.Key.Name + " cannot be null.");
            }
        }

        public void SetVersion(object entity, long version)
        {
            if (_version != null)
                _version.SetValue(entity, new Binary(BitConverter.GetBytes(version)));
        }

        private static JsonElement ToJson(object value, Type type)
        {
            if (type == typeof(Binary))
                return JsonSerializer.SerializeToElement(((Binary)value)?.ToArray());
            return JsonSerializer.SerializeToElement(value, type);
        }

        private static object FromJson(JsonElement value, Type type)
        {
            if (type == typeof(Binary))
                return value.ValueKind == JsonValueKind.Null ? null : new Binary(value.Deserialize<byte[]>());
            return value.Deserialize(type);
        }
    }
}
