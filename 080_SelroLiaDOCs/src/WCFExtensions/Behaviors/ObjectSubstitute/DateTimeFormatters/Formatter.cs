/*
 * Gives each type T one converter in Default. The static constructor asks FormatterResolver for
 * one and turns a resolver exception into an ErrorFormatter, which rethrows it on every Convert.
 * When the resolver returns null, it falls back to an EmptyFormatter that returns values
 * unchanged.
 */
using System;

namespace SelroLia.DOCs.WCFExtensions.Behaviors.ObjectSubstitute.DateTimeFormatters {
    public abstract class Formatter<T> {
        public Formatter() {
        }

        public static Formatter<T> Default { get; private set; }

        public abstract T Convert(T value, DateTimeKind toZone);

        /// <summary>
        /// Runs once per closed T, so resolution and any IL generation happen once per type.
        /// </summary>
        static Formatter() {
            object formatter = null;

            try {
                formatter = FormatterResolver.GetBuiltinFormatter(typeof(T));
            } catch (Exception ex) {
                formatter = new ErrorFormatter<T>(ex);
            }

            Default = (Formatter<T>)formatter ?? new EmptyFormatter<T>();
        }
    }

    internal sealed class ErrorFormatter<T> : Formatter<T> {
        public ErrorFormatter(Exception exception) {
            Exception = exception;
        }

        public Exception Exception { get; }

        public override T Convert(T value, DateTimeKind toZone) {
            throw new ApplicationException("ObjectSubstituteConvert", Exception);
        }
    }

    internal sealed class EmptyFormatter<T> : Formatter<T> {
        public override T Convert(T value, DateTimeKind toZone) {
            return value;
        }
    }
}
