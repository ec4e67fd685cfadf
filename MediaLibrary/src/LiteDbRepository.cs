using PelriVel;
using LiteDB;
using System.Collections.Generic;
using System.Linq;

namespace MediaLibrary
{
    /// <summary>
    /// A simple repository class allowing access to a <typeparamref name="T"/> objects from a LiteDB database.
    /// <para>
    /// Operations that mutate the database are synchronized on the lock object passed to the constructor; reads are not locked.
    /// </para>
    /// </summary>
    /// <typeparam name="T">Must be a top-level type that can be mapped to the database and implements interface <see cref="IIdentifiable"/>.</typeparam>
    public class LiteDbRepository<T> : IInfoRepository<T>, System.IDisposable
        where T : class, IIdentifiable
    {
        protected readonly LiteRepository _repository;
        private readonly object _lockObject;

        /// <summary>
        /// Constructs a repository out of an existing LiteRepository.
        /// <para>An existing LiteRepository may be generated in the following way:
        /// <code>
        /// public LiteRepository GetLiteDatabase(string databaseLocation)
        /// {
        ///    var database = new LiteDatabase(databaseLocation);
        ///    var repo = new LiteRepository(database);
        ///    return repo;
        /// }</code>
        /// </para>
        /// </summary>
        public LiteDbRepository(LiteRepository liteRepository, object lockObject)
        {
            // This instance takes ownership of the repository. Dispose closes it for every other
            // user as well.
            _repository = liteRepository;
            // Writes are serialized only among holders of this same object, so repositories
            // sharing one database must be given the same lock. A null lock makes every locked
            // call throw.
            _lockObject = lockObject;
        }

        /// <summary>
        /// Uses an <see href="http://www.litedb.org">external database tool</see> to map <paramref name="item"/>.
        /// <para>
        /// Sufficient auxiliary material is available at the above link on how to design a mappable class.
        /// In most cases someone building a UI could just follow this guide: http://www.litedb.org/api/object-mapping
        /// <para>
        /// The added item modifies the database and potentially impacts other concurrently running threads;
        /// thread impact is unspecified and depends on the underlying database library.
        /// For safety concerns, access is synchronized among the library threads.
        /// </para>
        /// </para>
        /// </summary>
        public void Add(T item)
        {
            if (item == null)
            {
                throw new System.NullReferenceException("Can't add null object to the database");
            }

            lock (_lockObject)
            {
                // Upsert inserts when no record has this Id and replaces the stored one otherwise,
                // so adding twice with one Id keeps a single record.
                _repository.Upsert<T>(item);
            }
        }

        public T Get(string id)
        {
            // This read is not locked, so it can run alongside a write. It returns null when no
            // record matches.
            return _repository.FirstOrDefault<T>(m => m.Id == id);
        }

        /// <summary>
        /// Removes an item from the underlying table.
        /// </summary>
        public void Remove(string id)
        {
            lock (_lockObject)
            {
                _repository.DeleteMany<T>(m => id.Equals(m.Id));
            }
        }

        /// <summary>
        /// Drops the active collection from the database.
        /// <para>The active collection is defined as the collection for which items can be added in <see cref="LiteDbRepository{T}"/>.</para>
        /// </summary>
        public void Clear()
        {
            lock (_lockObject)
            {
                // Drops by type name, which is the collection name GetCollection<T>() resolves by
                // default, so this removes the same collection that GetAll reads and Add writes.
                _repository.Database.DropCollection(typeof(T).Name);
            }
        }

        /// <summary>
        /// Gets the entirety of the active collection in the database.
        /// <para>The active collection is defined as the collection for which items can be added in <see cref="LiteDbRepository{T}"/>.</para>
        /// </summary>
        public IEnumerable<T> GetAll()
        {
            return _repository.Database.GetCollection<T>().FindAll();
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed repository is released. With disposing false there is nothing to free.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _repository.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Shrinks the database with respect to deleted artifacts.
        /// </summary>
        public void Shrink()
        {
            lock (_lockObject)
            {
                // Holding the lock keeps writers that share it out while the file is compacted.
                _repository.Database.Rebuild();
            }
        }
    }
}
