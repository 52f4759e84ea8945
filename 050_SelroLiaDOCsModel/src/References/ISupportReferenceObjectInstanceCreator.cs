/*
 * Lets an instance creator be set on the object; the property is write-only.
 */
namespace SelroLia.DOCs.Model.References
{
    internal interface ISupportReferenceObjectInstanceCreator
    {
        ReferenceObjectInstanceCreator Creator { set; }
    }
}
