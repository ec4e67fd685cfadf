using JetBrains.Annotations;
using System;

namespace PelriVel
{
    /// <summary>Представляет результат операции со значением.</summary>
    /// <remarks>Если существует состояние ошибки, корректные значения не гарантируются даже при возвращении статического значения вместо null.</remarks>
    [PublicAPI]
    public sealed class Result<T> : Result
    {
        public T Value { get; }

        /// <summary>
        /// Both value and error may be set; the error alone decides IsOk.
        /// </summary>
        public Result(T value, Error error) : base(error)
        {
            Value = value;
        }

        [CanBeNull]
        [ContractAnnotation("defaultResult:null => canbenull")]
        [ContractAnnotation("defaultResult:notnull => notnull")]
        public T ValueOr(T defaultResult) => IsOk ? Value : defaultResult;

        /// <summary>Возвращает значение, при ошибке бросает исключение ErrorResultException.</summary>
        /// <exception cref="ErrorResultException">Ошибка</exception>
        [NotNull]
        public T ValueOrThrow()
        {
            // Error is never null when IsOk is false, so the UnknownError fallback is only a
            // guard.
            if (!IsOk)
                throw new ErrorResultException(Error ?? Error.UnknownError);

            return Value;
        }

        /// <summary>Выполняет преобразование</summary>
        public Result<TOut> Select<TOut>([NotNull] Func<T, TOut> selector) => IsOk ? Ok(selector(Value)) : Fail<TOut>(Error);

        public override string ToString() => IsOk ? $@"Ok: {Value}" : Error.ToString();
    }
}
