using PelriVel.Services;

namespace PelriVel.CustomCms
{
    /// <summary>
    /// Polls the custom CMS for commands, runs them through the app API and sends the results
    /// back.
    /// </summary>
    public interface ICustomCmsClientService : IService, IInitializable
    {
    }
}
