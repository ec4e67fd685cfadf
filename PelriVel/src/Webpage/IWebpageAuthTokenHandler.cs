/*
 * Issues webpage auth tokens and checks whether a given token is authorised.
 */
namespace PelriVel.Webpage
{
    public interface IWebpageAuthTokenHandler
    {
        string GenerateToken();
        bool Authorize(string token);
    }
}
