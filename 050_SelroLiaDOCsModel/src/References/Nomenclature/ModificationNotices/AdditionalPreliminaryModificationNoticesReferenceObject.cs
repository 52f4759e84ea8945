namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    /// <summary>
    /// Дополнение к предварительному извещению; как и предварительное извещение, не проводит свои действия.
    /// </summary>
    public class AdditionalPreliminaryModificationNoticesReferenceObject : PreliminaryModificationNoticeReferenceObject
    {
        internal AdditionalPreliminaryModificationNoticesReferenceObject( ModificationNoticesReference reference ) : base( reference )
        {
        }
    }
}
