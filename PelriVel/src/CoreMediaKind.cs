/*
 * Three sealed classes give named integer codes for success, error and wait kinds, and each one
 * implements IMediaKind. The static fields are ready-made instances, and the public constructors
 * also accept codes outside those lists.
 */
namespace PelriVel
{
    public sealed class SuccessMediaKind : IMediaKind
    {
        /// <summary>
        /// Codes overlap across the three classes, so Code alone does not tell the kind apart; for
        /// example, SuccessMediaKind.Activation and ErrorMediaKind.UpdateSd both carry code 1.
        /// </summary>
        public static readonly SuccessMediaKind Default = new SuccessMediaKind(0);
        public static readonly SuccessMediaKind Activation = new SuccessMediaKind(1);
        public static readonly SuccessMediaKind UpdateApp = new SuccessMediaKind(2);
        public static readonly SuccessMediaKind NetworkSync = new SuccessMediaKind(3);

        public int Code { get; }

        public SuccessMediaKind(int code)
        {
            Code = code;
        }
    }

    public sealed class ErrorMediaKind : IMediaKind
    {
        /// <summary>
        /// None of these classes overrides Equals, so two instances built with the same code are
        /// still compared by reference.
        /// </summary>
        public static readonly ErrorMediaKind Default = new ErrorMediaKind(0);
        public static readonly ErrorMediaKind UpdateSd = new ErrorMediaKind(1);
        public static readonly ErrorMediaKind Memory = new ErrorMediaKind(2);
        public static readonly ErrorMediaKind UpdateApp = new ErrorMediaKind(3);
        public static readonly ErrorMediaKind Activation = new ErrorMediaKind(4);
        public static readonly ErrorMediaKind ActivationLimit = new ErrorMediaKind(5);

        public int Code { get; }

        public ErrorMediaKind(int code)
        {
            Code = code;
        }
    }

    public sealed class WaitMediaKind : IMediaKind
    {
        public static readonly WaitMediaKind Default = new WaitMediaKind(0);
        public static readonly WaitMediaKind Activation = new WaitMediaKind(1);
        public static readonly WaitMediaKind Update = new WaitMediaKind(2);
        public static readonly WaitMediaKind VideoConvert = new WaitMediaKind(3);

        public int Code { get; }

        public WaitMediaKind(int code)
        {
            Code = code;
        }
    }
}
