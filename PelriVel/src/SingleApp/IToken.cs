/*
 * Exposes a token as a read-only string.
 */
namespace PelriVel.SingleApp
{
    public interface IToken
    {
        string Token { get; }
    }
}
