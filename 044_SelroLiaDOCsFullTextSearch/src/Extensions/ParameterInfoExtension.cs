/*
 * Treats a parameter as possibly formatted when it is of document or XML type, or is edited
 * through the RTF or HTML control. The control names are compared exactly and case-sensitively.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.FullTextSearch.Extensions
{
    internal static class ParameterInfoExtension
    {
        internal static bool CanContainFormattedText(this ParameterInfo parameter)
        {
            return parameter.ParameterType == ParameterTypeId.Document ||
                parameter.ParameterType == ParameterTypeId.XML ||
                parameter.UserControl == "RtfEdit" ||
                parameter.UserControl == "HtmlEdit";
        }
    }
}
