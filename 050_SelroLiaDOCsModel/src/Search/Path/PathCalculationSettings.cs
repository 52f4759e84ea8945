/*
 * Options for evaluating path values; WithStaticReference defaults to true.
 */
namespace SelroLia.DOCs.Model.Search.Path
{
    public sealed class PathCalculationSettings
    {
        public bool Distinct { get; set; }
        public bool WithStaticReference { get; set; } = true;
    }
}
