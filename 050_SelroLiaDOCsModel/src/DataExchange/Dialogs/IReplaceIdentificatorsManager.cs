/*
 * Returns a value for a given source string and is visible only inside this assembly.
 */
namespace SelroLia.DOCs.Model.DataExchange.Dialogs
{
    internal interface IReplaceIdentificatorsManager
    {
        string GetValue(string sourceString);
    }
}
