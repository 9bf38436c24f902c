/*
 * Holds entities in a dictionary keyed by string id and presents them to observers as a read-only,
 * change-notifying list. AddEntity and both Clear overloads end by raising a Reset
 * CollectionChanged event, so listeners reload the whole set. The indexer and the nested
 * enumerator both reach items by position in the dictionary's enumeration order. A lazily created
 * static instance is shared for each entity type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
namespace Lantano.Maintenance.Core.Entities
{
    public class EntityCache<TEntity> : IReadOnlyCollection<TEntity>, INotifyCollectionChanged, IList 
    {
        /// <summary>
        /// Generic statics are per constructed type, so each TEntity gets its own instance, built
        /// on first read of Instance.
        /// </summary>
        private static EntityCache<TEntity> instance;
        public static EntityCache<TEntity> Instance
        {
            get
            { 
                if (instance == null)
                {
                    instance = new EntityCache<TEntity>();
                }
                return instance;
            }
        }
        private readonly Dictionary<string, TEntity> cache = new Dictionary<string, TEntity>();

        protected EntityCache()
        {
        }
        /// <summary>
        /// Dictionary.Add throws on a duplicate or null id, and then no event is raised.
        /// </summary>
        public void AddEntity(string id, TEntity entity)
        {
            cache.Add(id, entity);
            NotifyCollectionChanged();
        }
        public void Clear()
        {
            cache.Clear();
            NotifyCollectionChanged();
        }
        /// <summary>
        /// Removes the entries the predicate matches by rebuilding from a copy, so the dictionary
        /// is never changed while being iterated. Example: ids a, b, c with the predicate matching
        /// b leaves a and c, followed by a single Reset event.
        /// </summary>
        public void Clear(System.Func<TEntity, bool> predicate)
        {
            var oldCache = new Dictionary<string, TEntity>(cache);
            cache.Clear();
            foreach (var item in oldCache)
            {
                if (!predicate(item.Value))
                {
                    cache.Add(item.Key, item.Value);
                }
            }
            NotifyCollectionChanged();
        }
        /// <summary>
        /// An unknown id yields default(TEntity), which is null for reference types.
        /// </summary>
        public TEntity GetEntity(string id)
        {
            if (!cache.TryGetValue(id, out TEntity entity))
            {
                return default(TEntity);
            }
            return entity;
        }

        #region IList

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Reset carries no items or indexes, so handlers must treat the whole collection as
        /// changed.
        /// </summary>
        public void NotifyCollectionChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool IsFixedSize
        {
            get => false;
        }

        public bool IsReadOnly
        {
            get => true;
        }

        public bool IsSynchronized
        {
            get => false;
        }

        public object SyncRoot
        {
            get => this;
        }

        public object this[int index]
        {
            // ElementAt walks the dictionary from its start on every call, and an index outside
            // 0..Count-1 throws.
            get => cache.ElementAt(index).Value;
            set { }
        }

        public int Add(object value)
        {
            return -1;
        }

        public bool Contains(object value)
        {
            return false;
        }

        public int IndexOf(object value)
        {
            return -1;
        }

        public void Insert(int index, object value)
        {
        }

        public void Remove(object value)
        {
        }

        public void RemoveAt(int index)
        {
        }

        public void CopyTo(System.Array array, int index)
        {
        }

        public int Count => cache.Count;

        /// <summary>
        /// The cursor starts before the first item at -1. MoveNext stops advancing at Count, so
        /// after the end it keeps returning false. With two entries the cursor goes 0 (true), 1
        /// (true), 2 (false), then stays at 2.
        /// </summary>
        private class CacheEnumerator : IEnumerator<TEntity>
        {
            int cursor;
            private readonly Dictionary<string, TEntity> cache;
            internal CacheEnumerator(Dictionary<string, TEntity> cache)
            {
                this.cache = cache;
                this.cursor = -1;
            }
            private TEntity GetCurrent() => cache.ElementAt(cursor).Value;

            TEntity IEnumerator<TEntity>.Current => GetCurrent();

            object IEnumerator.Current => GetCurrent();

            bool IEnumerator.MoveNext()
            {
                if (cursor < cache.Count)
                {
                    cursor++;
                }
                return cursor < cache.Count;
            }
            void IEnumerator.Reset()
            {
                cursor = -1;
            }
            void System.IDisposable.Dispose()
            {
            }
        }

        public IEnumerator<TEntity> GetEnumerator() => InternalGetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => InternalGetEnumerator();
        private IEnumerator<TEntity> InternalGetEnumerator() => new CacheEnumerator(this.cache);
        #endregion
    }
}
