/*
 * Registers initializable entities together with their dependencies and runs Initialize across the
 * registered entities.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Services
{
    public interface IInitManager
    {
        IReadOnlyList<IInitializable> Entities { get; }

        void Add(IInitializable entity, params IInitializable[] dependencies);

        Task Initialize();
    }
}
