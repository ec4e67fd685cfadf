/*
 * Builds name-value header pairs, with the content type defaulting to application/json.
 */
namespace PelriVel.Platform
{
    public interface IHeaderGenerator
    {
        (string, string)[] GenerateHeaders(string contentType = "application/json");
    }
}
