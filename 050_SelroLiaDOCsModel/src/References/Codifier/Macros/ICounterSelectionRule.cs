/*
 * Runs a selection rule over named calculated values and returns a string.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Codifier.Macros
{
    public interface ICounterSelectionRule
    {
        public string Run(IDictionary<string, string> calculatedObjects);
    }
}
