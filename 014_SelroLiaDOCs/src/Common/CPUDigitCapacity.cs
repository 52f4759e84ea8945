namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// AnyCPU is zero, so an unset value reads as AnyCPU.
    /// </summary>
    public enum CPUDigitCapacity
    {
        AnyCPU = 0,
        x86 = 1,
        x64 = 2,
        /// <summary>
        /// Not known (a preview program found with no connection to ask).
        /// </summary>
        Unknown = 3
    }
}
