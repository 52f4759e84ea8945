/*
 * Parameter info extended with options, a values storage id and a list of reference links. The
 * links are added through GetExtendedParameterReferenceLinks and read through Aliases.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeExtendedParameterInfo : DataExchangeParameterInfo
    {
        private List<DataExchangeExtendedParameterReferenceLink> _aliases = new List<DataExchangeExtendedParameterReferenceLink>();

        internal DataExchangeExtendedParameterInfo() : base()
        {
            Aliases = _aliases.AsReadOnly();
        }

        public ExtendedParameterInfoOptions ExtendedOptions { get; internal set; }

        /// <summary>
        /// Set in the constructor as a view over _aliases. If assembly code assigns another
        /// collection, later additions to _aliases stop showing here.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeExtendedParameterReferenceLink> Aliases { get; internal set; }

        public int ValuesStorageId { get; internal set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeExtendedParameterReferenceLink> GetExtendedParameterReferenceLinks() => _aliases;
    }
}
