namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    /// <summary>
    /// Untyped view of Formatter&lt;TResolver, T&gt;.
    /// </summary>
    public interface IFormatter
    {
        FormatterMode Mode { get; }
    }
}
