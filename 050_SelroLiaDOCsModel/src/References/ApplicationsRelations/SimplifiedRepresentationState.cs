/*
 * Three-way setting: Default, or an explicit Yes or No.
 */
namespace SelroLia.DOCs.Model.References.ApplicationsRelations
{
    public enum SimplifiedRepresentationState
    {
        Default,

        Yes,

        No
    }
}
