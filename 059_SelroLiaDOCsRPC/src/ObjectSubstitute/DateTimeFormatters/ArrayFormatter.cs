/*
 * Transforms each element of an array in place with the element type's default formatter. The
 * element formatter's mode is reported as the array's own mode, so callers choose Convert or
 * Modify to match the elements.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    using System;
    using ObjectSubstitute.Resolvers;

    internal sealed class ArrayFormatter<TResolver, T> : Formatter<TResolver, T[]>
        where TResolver : Resolver
    {
        public override FormatterMode Mode => _formatter.Mode;

        public override T[]? Convert(T[]? value, DateTimeKind toZone)
        {
            if (value is null)
                return null;

            for (var i = 0; i < value.Length; i++)
            {
                // Each converted element is written back into the same array, so the caller's
                // array is changed and that same array is returned.
                value[i] = _formatter.Convert(value[i]!, toZone)!;
            }

            return value;
        }

        public override void Modify(T[]? value, DateTimeKind toZone)
        {
            if (value is null)
                return;

            for (var i = 0; i < value.Length; i++)
            {
                _formatter.Modify(value[i]!, toZone);
            }
        }

        private readonly Formatter<TResolver, T> _formatter = Formatter<TResolver, T>.Default;
    }
}
