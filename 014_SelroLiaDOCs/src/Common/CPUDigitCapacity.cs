namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// AnyCPU is zero, so an unset value reads as AnyCPU.
    /// </summary>
    public enum CPUDigitCapacity
    {
        AnyCPU = 0,
        x86 = 1,
        x64 = 2
    }
}
