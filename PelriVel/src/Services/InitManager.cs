/*
 * Registers initializable entities with their dependencies, then initializes them in dependency
 * order. Add builds a graph of DependentEntity nodes, so every dependency must be registered
 * before anything that names it. Initialize starts from the nodes with no parents and walks down
 * through their children, initializing a node only once all of its parents are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelriVel.Services
{
    public class InitManager : IInitManager
    {
        private readonly List<IInitializable> _entities;
        private readonly List<DependentEntity> _dependentEntities;

        public IReadOnlyList<IInitializable> Entities => _entities;

        private readonly object _lockObject = new object();

        public InitManager()
        {
            _entities = new List<IInitializable>();
            _dependentEntities = new List<DependentEntity>();
        }

        public void Add(IInitializable entity, params IInitializable[] dependencies)
        {
            if (entity == null)
            {
                throw new NullReferenceException($"{nameof(entity)} can't be null");
            }

            lock (_lockObject)
            {
                _entities.Add(entity);
                var dependentEntity = new DependentEntity(entity);
                _dependentEntities.Add(dependentEntity);

                // The entity and its node are already registered by the time a missing dependency
                // raises the ArgumentException below.
                foreach (var serviceDependency in dependencies)
                {
                    var dependency = GetDependentEntity(serviceDependency);
                    if (dependency == null)
                    {
                        throw new ArgumentException($"Can't find entity: {serviceDependency}");
                    }

                    dependentEntity.AddDependency(dependency);
                }
            }
        }

        private DependentEntity GetDependentEntity(IInitializable entity)
        {
            // Matches by reference, so an entity added twice always resolves to its first node.
            return _dependentEntities.Find(s => ReferenceEquals(s.Entity, entity));
        }

        public async Task Initialize()
        {
            // An empty manager, or one where every node has a parent, throws here.
            var rootEntities = _dependentEntities.Where(s => s.Parents.Count == 0).ToList();
            if (rootEntities.Count == 0)
            {
                throw new Exception("Can't find any entity without dependencies");
            }
            foreach (var entity in rootEntities)
            {
                await InnerInit(entity).ConfigureAwait(false);
            }
        }

        private async Task InnerInit(DependentEntity entity)
        {
            // A child with several parents is skipped until the last of them finishes. If A and B
            // are both parents of C, visiting C from A returns early, and C is initialized when it
            // is reached again from B.
            if (entity.IsInitialized || entity.Parents.Any(e => !e.IsInitialized))
            {
                return;
            }
            await entity.Initialize().ConfigureAwait(false);
            foreach (var child in entity.Children)
            {
                await InnerInit(child).ConfigureAwait(false);
            }
        }
    }
}
