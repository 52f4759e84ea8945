/*
 * Extended parameter info that adds an alias link, a master attribute known by both int id and
 * Guid, and a class id. All of these are set through internal setters after the internal
 * constructor runs.
 */
using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeAliasedParameterInfo : DataExchangeExtendedParameterInfo
    {
        internal DataExchangeAliasedParameterInfo() : base()
        {
        }

        public DataExchangeExtendedParameterReferenceLink Alias { get; internal set; }

        public int MasterAttributeId { get; internal set; }

        public Guid MasterAttributeGuid { get; internal set; }

        public int ClassId { get; internal set; }
    }
}
