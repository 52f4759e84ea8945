/*
 * Abstract formatter for each pairing of a resolver marker with a value type. Its static
 * constructor runs once per closed generic and fixes Default from the built-in lookup.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    using System;
    using ObjectSubstitute.Resolvers;

    public abstract class Formatter<TResolver, T> : IFormatter
        where TResolver : Resolver
    {
        public abstract FormatterMode Mode { get; }

        public abstract T? Convert(T? value, DateTimeKind toZone);

        public abstract void Modify(T value, DateTimeKind toZone);

        public static Formatter<TResolver, T> Default { get; }
        
        static Formatter()
        {
            object? formatter;

            try
            {
                formatter = FormatterResolver.GetBuiltinFormatter<TResolver, T>();
            }
            catch (Exception error)
            {
                // Failures are captured instead of thrown, so the type still initializes and the
                // error is raised on the first Convert.
                formatter = new ErrorFormatter<TResolver, T>(error);
            }

            // A null lookup result means no formatter applies, so the identity EmptyFormatter is
            // used.
            Default = (Formatter<TResolver, T>?)formatter ?? new EmptyFormatter<TResolver, T>();
        }
    }
}
