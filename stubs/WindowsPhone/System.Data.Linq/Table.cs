// Stand-in for System.Data.Linq.Table<T>: LINQ over the stored rows, with an identity map and change tracking per DataContext.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace System.Data.Linq
{
    internal interface ITrackedTable
    {
        bool HasChanges { get; }

        void Check(DatabaseFile database);

        void Apply(DatabaseFile database);

        void AcceptChanges();
    }

    public sealed class Table<TEntity> : IQueryable<TEntity>, ITrackedTable where TEntity : class
    {
        private readonly DataContext _context;
        private readonly EntityMapping _mapping = EntityMapping.Get(typeof(TEntity));
        private readonly IQueryable<TEntity> _query;
        private readonly Dictionary<string, TEntity> _identities = new Dictionary<string, TEntity>();
        // The column values of each tracked entity as last read or written.
        private readonly Dictionary<TEntity, Dictionary<string, JsonElement>> _originals = new Dictionary<TEntity, Dictionary<string, JsonElement>>(ReferenceEqualityComparer.Instance);
        private readonly List<TEntity> _inserts = new List<TEntity>();
        private readonly List<TEntity> _deletes = new List<TEntity>();

        internal Table(DataContext context)
        {
            _context = context;
            // LINQ to objects over a lazy sequence, so the rows are read when a query runs.
            _query = new EnumerableQuery<TEntity>(ReadAll());
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return _query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return _query.Provider; }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return ReadAll().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void InsertOnSubmit(TEntity entity)
        {
            if (!_deletes.Remove(entity) && !_inserts.Contains(entity))
                _inserts.Add(entity);
        }

        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (var entity in entities.ToList())
                InsertOnSubmit(entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            if (_inserts.Remove(entity))
                return;
            if (!_originals.ContainsKey(entity))
                throw new InvalidOperationException("Cannot remove an entity that has not been attached.");
            if (!_deletes.Contains(entity))
                _deletes.Add(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (var entity in entities.ToList())
                DeleteOnSubmit(entity);
        }

        /// <summary>Tracks an entity of another context as unchanged; it stands for its row in this context from now on.</summary>
        public void Attach(TEntity entity)
        {
            TEntity known;
            // An entity with the same key that is already tracked is replaced here; LINQ to SQL
            // throws DuplicateKeyException instead.
            if (_identities.TryGetValue(_mapping.KeyOf(entity), out known))
                _originals.Remove(known);
            Track(entity);
        }

        bool ITrackedTable.HasChanges
        {
            get { return _inserts.Count > 0 || _deletes.Count > 0 || Updates().Any(); }
        }

        void ITrackedTable.Check(DatabaseFile database)
        {
            var keys = new HashSet<string>(DataContext.Rows(database, _mapping.TableName).Select(_mapping.KeyOf));
            foreach (var entity in _inserts)
            {
                _mapping.CheckNulls(entity);
                if (!keys.Add(_mapping.KeyOf(entity)))
                    throw new InvalidOperationException("A row with the key " + _mapping.KeyOf(entity) + " already exists in " + _mapping.TableName + ".");
            }
            foreach (var entity in Updates())
                _mapping.CheckNulls(entity);
        }

        void ITrackedTable.Apply(DatabaseFile database)
        {
            var rows = DataContext.Rows(database, _mapping.TableName);
            foreach (var entity in _deletes)
                rows.RemoveAll(row => _mapping.KeyOf(row) == _mapping.KeyOf(entity));
            // Versions are never compared, and an update whose row another context deleted is
            // dropped silently; LINQ to SQL reports such conflicts with ChangeConflictException.
            foreach (var entity in Updates().ToList())
            {
                var index = rows.FindIndex(row => _mapping.KeyOf(row) == _mapping.KeyOf(entity));
                _mapping.SetVersion(entity, ++database.RowVersion);
                if (index >= 0)
                    rows[index] = _mapping.ToRow(entity);
            }
            foreach (var entity in _inserts)
            {
                _mapping.SetVersion(entity, ++database.RowVersion);
                rows.Add(_mapping.ToRow(entity));
            }
        }

        void ITrackedTable.AcceptChanges()
        {
            foreach (var entity in _deletes)
            {
                _identities.Remove(_mapping.KeyOf(entity));
                _originals.Remove(entity);
            }
            foreach (var entity in _inserts.Concat(_originals.Keys.ToList()))
                Track(entity);
            _inserts.Clear();
            _deletes.Clear();
        }

        private IEnumerable<TEntity> Updates()
        {
            return _originals.Where(o => !_deletes.Contains(o.Key) && _mapping.IsChanged(o.Key, o.Value)).Select(o => o.Key);
        }

        private IEnumerable<TEntity> ReadAll()
        {
            foreach (var row in _context.ReadRows(_mapping.TableName))
                yield return Materialize(row);
        }

        private TEntity Materialize(Dictionary<string, JsonElement> row)
        {
            // A row already read by this context gives back the same object, with its current values.
            TEntity entity;
            if (!_identities.TryGetValue(_mapping.KeyOf(row), out entity))
            {
                entity = Activator.CreateInstance<TEntity>();
                _mapping.Fill(entity, row);
                Track(entity);
            }
            return entity;
        }

        private void Track(TEntity entity)
        {
            _identities[_mapping.KeyOf(entity)] = entity;
            _originals[entity] = _mapping.ToRow(entity);
        }
    }
}
