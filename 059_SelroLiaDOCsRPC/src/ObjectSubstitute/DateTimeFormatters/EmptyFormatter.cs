/*
 * Identity formatter that returns or leaves the value unchanged. It is the fallback for types with
 * no built-in formatter, and HasTransform tests for it.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    using ObjectSubstitute.Resolvers;

    internal sealed class EmptyFormatter<TResolver, T> : Formatter<TResolver, T>
        where TResolver : Resolver
    {
        public override FormatterMode Mode => FormatterMode.Convert;
        
        public override T Convert(T value, System.DateTimeKind toZone)
        {
            return value;
        }

        public override void Modify(T value, System.DateTimeKind toZone)
        {}
    }
}
