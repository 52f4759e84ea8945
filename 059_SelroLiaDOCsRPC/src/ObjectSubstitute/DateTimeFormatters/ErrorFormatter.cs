/*
 * Holds the exception raised while a formatter was being resolved. It rethrows that exception,
 * wrapped in an InvalidOperationException, the first time a value is converted, so the failure
 * appears at use rather than during type initialization.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    using System;
    using ObjectSubstitute.Resolvers;

    internal sealed class ErrorFormatter<TResolver, T> : Formatter<TResolver, T>
        where TResolver : Resolver
    {
        public ErrorFormatter(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        /// <summary>
        /// Convert mode makes the resolver formatters call Convert, which raises the stored error.
        /// </summary>
        public override FormatterMode Mode => FormatterMode.Convert;

        public override T Convert(T value, DateTimeKind toZone)
        {
            throw new InvalidOperationException("ObjectSubstituteConvert", Exception);
        }

        public override void Modify(T value, DateTimeKind toZone)
        {
            throw new NotSupportedException();
        }
    }
}
