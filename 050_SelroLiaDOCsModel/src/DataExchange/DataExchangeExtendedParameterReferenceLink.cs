/*
 * Reference link naming a parameter, its group and its class, each by both int id and Guid, and
 * carrying an alias string and a comment. It inherits Id and Guid from DataExchangeKeyObject.
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeExtendedParameterReferenceLink : DataExchangeKeyObject
    {
        internal DataExchangeExtendedParameterReferenceLink() : base()
        {
        }

		public int ParameterId { get; internal set; }

		public Guid ParameterGuid { get; internal set; }

		public int GroupId { get; internal set; }

        public Guid GroupGuid { get; internal set; }

		public int ClassId { get; internal set; }

        public Guid ClassGuid { get; internal set; }

		public string Alias { get; internal set; }

		public string Comment { get; internal set; }
    }
}
