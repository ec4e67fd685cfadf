/*
 * Log levels Debug through Error, plus Success, numbered 0 to 4 implicitly.
 */
namespace PelriVel
{
    public enum CrmLogType
    {
        Debug,
        Info,
        Warn,
        Error,
        Success
    }
}
