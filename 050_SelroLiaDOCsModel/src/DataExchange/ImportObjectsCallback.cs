using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Exceptions;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.DataExchange
{
    /// <summary>
    /// Receives the imported objects as a map from an int key to lists of ints.
    /// </summary>
    public delegate void ImportObjectsCallback(Dictionary<int, List<int>> importedObjects);
}
