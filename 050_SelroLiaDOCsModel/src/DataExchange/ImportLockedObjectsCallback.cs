using System.Collections.Generic;

namespace SelroLia.DOCs.Model.DataExchange
{ 
    /// <summary>
    /// Receives the locked objects of an import as a list of descriptions.
    /// </summary>
    public delegate void ImportLockedObjectsCallback(List<ImportLockedObjectDescription> lockedObjects);
}
