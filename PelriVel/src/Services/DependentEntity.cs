/*
 * Graph node wrapping one initializable entity. It links to the nodes it depends on (Parents) and
 * to those that depend on it (Children), and it carries a flag set once its initialization
 * completes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Services
{
    internal class DependentEntity
    {
        public IInitializable Entity { get; }
        public List<DependentEntity> Children { get; }
        public List<DependentEntity> Parents { get; }
        public bool IsInitialized { get; private set; }

        public DependentEntity(IInitializable entity)
        {
            Entity = entity ?? throw new System.NullReferenceException();
            Children = new List<DependentEntity>();
            Parents = new List<DependentEntity>();
            IsInitialized = false;
        }

        /// <summary>
        /// Links both directions at once: the given node becomes a parent of this one, and this
        /// node a child of it.
        /// </summary>
        public void AddDependency(DependentEntity entity)
        {
            Parents.Add(entity);
            entity.Children.Add(this);
        }

        public async Task Initialize()
        {
            // IsInitialized is set only after the await succeeds, so a failing initialization
            // leaves the node marked not initialized.
            await Entity.Initialize().ConfigureAwait(false);
            IsInitialized = true;
        }
    }
}
