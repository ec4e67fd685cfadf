/*
 * Supplies an email address as a read-only string.
 */
namespace PelriVel
{
    public interface IEmailProvider
    {
        string Email { get; }
    }
}
