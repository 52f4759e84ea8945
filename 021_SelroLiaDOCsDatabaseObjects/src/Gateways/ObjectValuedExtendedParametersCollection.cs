/*
 * Maps each object, version and client view key to the set of parameter ids that have values for
 * it; the constructors pass straight through to Dictionary.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal class ObjectValuedExtendedParametersCollection : Dictionary<ObjectExtendedParametersKey, HashSet<int>>
    {
        public ObjectValuedExtendedParametersCollection()
        {
        }

        public ObjectValuedExtendedParametersCollection(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Copies the entries; the HashSet values are shared with the source dictionary, not
        /// cloned.
        /// </summary>
        public ObjectValuedExtendedParametersCollection(Dictionary<ObjectExtendedParametersKey, HashSet<int>> items)
            : base(items)
        {
        }
    }
}
