/*
 * Text format of a description: plain text, HTML or RTF.
 */
namespace SelroLia.DOCs.Model.References.Assignments
{
    public enum DescriptionFormatType
    {
        Text,

        Html,

        Rtf
    }
}
