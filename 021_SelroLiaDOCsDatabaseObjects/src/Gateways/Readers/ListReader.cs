/*
 * Reader that routes simple indexed IN-filter values through a ReaderQueue, which it creates on
 * the first such term. ExecuteNextQuery returns the result of that queue's Dequeue, and returns
 * false if no queue was ever created.
 */
using System.Collections;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public class ListReader : ReferenceObjectReader
    {
        #region Основные поля

        private ReaderQueue _simpleTermQueue;

        #endregion

        protected internal override bool CanUseNonRecursiveCompositeQuery => false;

        #region Конструкторы

        public ListReader(int groupId, ObjectLoadSettings settings, SessionContext sessionContext)
            :
            base(groupId, settings, sessionContext)
        {
        }

        #endregion

        internal override bool ExecuteNextQuery()
        {
            return _simpleTermQueue?.Dequeue() ?? false;
        }

        protected override ICollection OnSimpleIndexedTermInFilterExecute(ICollection values)
        {
            // The queue is built only on the first call. Later calls reuse it, ignore the values
            // passed in, and return its Current.
            return (_simpleTermQueue ??= new ReaderQueue(this, values)).Current;
        }
    }
}
