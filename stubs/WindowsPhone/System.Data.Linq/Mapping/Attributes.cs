// Stand-in for System.Data.Linq.Mapping's TableAttribute and ColumnAttribute: the mapping of entities to tables.
namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Lacks LINQ to SQL's Name, DbType and IsDbGenerated, and fits properties only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute()
        {
            CanBeNull = true;
        }

        public bool IsPrimaryKey { get; set; }

        public bool IsVersion { get; set; }

        public bool CanBeNull { get; set; }
    }
}
