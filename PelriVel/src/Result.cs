using JetBrains.Annotations;

namespace PelriVel
{
    /// <summary>Представляет результат операции.</summary>
    /// <remarks>Если существует состояние ошибки, корректные значения не гарантируются даже при возвращении статического значения вместо null.</remarks>
    [PublicAPI]
    public class Result
    {
        /// <summary>
        /// One shared success instance; Ok() never allocates.
        /// </summary>
        private static readonly Result _okResult = new Result(null);

        public Error Error { get; }

        /// <summary>
        /// Success is defined only by Error being null.
        /// </summary>
        public bool IsOk => Error is null;

        public bool IsError => !IsOk;

        public Result([CanBeNull] Error error)
        {
            Error = error;
        }

        /// <summary>
        /// Ok with a null value is still a success.
        /// </summary>
        public static Result<T> Ok<T>(T value) => new Result<T>(value, null);

        [NotNull]
        public static Result Ok() => _okResult;

        /// <summary>
        /// A null message becomes "" inside Error.
        /// </summary>
        public static Result<T> Fail<T>(int code, [CanBeNull] string message) => Fail<T>(new Error(code, message));

        /// <summary>
        /// Value is default(T) on failure, so it must not be read without checking IsOk.
        /// </summary>
        [NotNull]
        public static Result<T> Fail<T>([NotNull] Error error) => new Result<T>(default(T), error);

        public static Result Fail(int code, string message) => Fail(new Error(code, message));

        public static Result Fail(Error error) => new Result(error);

        /// <summary>Проверяет наличие ошибки. В случае наличия ошибки бросает исключение ErrorResultException.</summary>
        /// <exception cref="ErrorResultException">Ошибка</exception>
        public void ThrowOnError() => ThrowOnError(Error);

        /// <summary>Проверяет наличие ошибки. В случае наличия ошибки бросает исключение ErrorResultException.</summary>
        /// <exception cref="ErrorResultException">Ошибка</exception>
        public static void ThrowOnError(Error error)
        {
            if (error != null)
            {
                throw new ErrorResultException(error);
            }
        }

        /// <summary>
        /// Prints "Ok" or the error's text, such as "Error code: 5, message: x".
        /// </summary>
        public override string ToString() => IsOk ? @"Ok" : Error.ToString();
    }
}
