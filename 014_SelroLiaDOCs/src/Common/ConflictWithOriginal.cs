namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// None is zero, so a stored or unset value of 0 reads as no conflict.
    /// </summary>
    public enum ConflictWithOriginal
    {
        None = 0,
        Deleted = 1,
        Changed = 2
    }
}
