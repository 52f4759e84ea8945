/*
 * Abstract root giving derived data-exchange types an int Id and a Guid, both set inside the
 * assembly. ToString renders them as "[Id:Guid]".
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public abstract class DataExchangeKeyObject
    {
        protected DataExchangeKeyObject() 
        {
        }

		public int Id { get; internal set; }

		public Guid Guid { get; internal set; }

        public override string ToString()
        {
            return string.Format("[{0}:{1}]", Id, Guid);
        }
    }
}
