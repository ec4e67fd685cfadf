/*
 * Looks up a message string by collection name and an object key.
 */
namespace PelriVel
{
    public interface IMessageManager
    {
        string GetMessage(string collectionName, object key);
    }
}
