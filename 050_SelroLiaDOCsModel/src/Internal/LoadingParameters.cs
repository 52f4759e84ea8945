namespace SelroLia.DOCs.Model.Internal
{
    /// <summary>
    /// Sets the number of objects in each loading packet at 10000.
    /// </summary>
    internal static class LoadingParameters
    {
        public const int ObjectPacketSize = 10000;
    }
}
