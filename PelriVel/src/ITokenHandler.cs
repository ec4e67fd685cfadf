/*
 * Checks whether a token string is valid.
 */
namespace PelriVel
{
    public interface ITokenHandler
    {
        bool IsValid(string token);
    }
}
