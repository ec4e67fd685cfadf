/*
 * Declares one member that returns, as a string, the link to use once a web page login succeeds;
 * implementers decide how the link is built.
 */
namespace PelriVel.Webpage
{
    public interface IWebpageLoginLinkProvider
    {
        string GetLoginSuccessLink();
    }
}
