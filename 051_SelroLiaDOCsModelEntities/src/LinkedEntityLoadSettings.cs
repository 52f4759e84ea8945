namespace SelroLia.DOCs.Model.Entities
{
    /// <summary>
    /// Load settings of linked-object entries, which entity load settings do not support: the only members
    /// naming this type (EntityLoadSettings' Get/Add methods) are obsolete as errors and throw
    /// NotSupportedException, so no instance is ever made.
    /// </summary>
    public sealed class LinkedEntityLoadSettings
    {
        private LinkedEntityLoadSettings()
        {
        }
    }
}
