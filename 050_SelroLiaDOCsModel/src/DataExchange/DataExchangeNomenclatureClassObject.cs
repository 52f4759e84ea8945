/*
 * Class object extended with a reference id, a reference class id, a linked-inherit flag and
 * nomenclature rules. Unlike the other collections, Rules is the List itself rather than a
 * read-only view, so any holder can change it.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeNomenclatureClassObject : DataExchangeClassObject
    {
        public List<DataExchangeNomenclatureRule> Rules { get; } = new List<DataExchangeNomenclatureRule>();

        internal DataExchangeNomenclatureClassObject() : base()
        {
        }

		public int ReferenceId { get; internal set; }

		public int ReferenceClassId { get; internal set; }

		public bool LinkedInheritClasses { get; internal set; }
    }
}
