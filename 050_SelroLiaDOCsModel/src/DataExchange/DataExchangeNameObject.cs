/*
 * Adds a Name to the key object. The sealed ToString yields "[Id:Guid] Name", and no subclass can
 * override it.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public abstract class DataExchangeNameObject : DataExchangeKeyObject
    {
        protected DataExchangeNameObject()
        {
        }

		public string Name { get; internal set; }

        public sealed override string ToString()
        {
            return string.Format("[{0}:{1}] {2}", Id, Guid, Name);
        }
    }
}
