/*
 * Abstract base for objects that carry parameters and link maps, added on top of the Id and Guid
 * from DataExchangeKeyObject. Parameters is a read-only view over a list filled through
 * GetParameters. The two link dictionaries have no default value and are assigned by assembly
 * code.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public abstract class DataExchangeDesktopObject : DataExchangeKeyObject
    {
        private readonly List<DataExchangeParameter> _parameters = new List<DataExchangeParameter>();

        protected DataExchangeDesktopObject()
        {
            Parameters = _parameters.AsReadOnly();
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeParameter> Parameters { get; }

        public System.Collections.ObjectModel.ReadOnlyDictionary<int, System.Collections.ObjectModel.ReadOnlyCollection<int>> Links { get; internal set; }

        // reference parameterId, reference objectId, linked objects
        public System.Collections.ObjectModel.ReadOnlyDictionary<int, System.Collections.ObjectModel.ReadOnlyDictionary<int, System.Collections.ObjectModel.ReadOnlyCollection<int>>> AnyReferenceLinks { get; internal set; }

        /// <summary>
        /// Both dictionaries must be assigned before this is read, since a null one throws
        /// NullReferenceException. The result is true when either dictionary has at least one key.
        /// </summary>
        public bool HasLinks => Links.Count > 0 || AnyReferenceLinks.Count > 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeParameter> GetParameters() => _parameters;
    }
}
