/*
 * Holds integer error codes as constants; CoreError is 10000, set apart from the general codes
 * numbered 1001 through 1005.
 */
namespace PelriVel
{
    public static class ApiErrors
    {
        public const int CoreError                  = 10000;

        public const int UnknownError               = 1001;
        public const int InvalidArgument            = 1002;
        public const int Warning                    = 1003;
        public const int HardwareError              = 1004;
        public const int InvalidState               = 1005;
    }
}
