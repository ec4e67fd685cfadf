/*
 * Exposes the CustomCmsClientLocalConfig and persists it through Save.
 */
using PelriVel.CustomCms;

namespace PelriVel
{
    public interface ICustomCmsConfigProvider
    {
        CustomCmsClientLocalConfig CustomCmsConfig { get; }
        void Save();
    }
}
