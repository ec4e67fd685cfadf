/*
 * Anything identified by a string Id.
 */
namespace PelriVel
{
    public interface IIdentifiable
    {
        string Id { get; }
    }
}
