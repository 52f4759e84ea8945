/*
 * Reads entities of a group and feeds the values of a simple indexed filter term through a
 * ReaderQueue. ExecuteNextQuery reports whether that queue advanced, and returns false before any
 * such term has been seen.
 */
using System.Collections;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities
{
	public class EntityListReader : EntityReferenceObjectReader
	{
		private ReaderQueue _simpleTermQueue;

		public EntityListReader(DOCs.Data.EntityLoadSettings settings, bool countOnlyMode,
		  ParameterGroupsGateway groupsGateway, SessionContext sessionContext)
		  : base(settings, countOnlyMode, groupsGateway, sessionContext)
		{
		}

		internal override bool ExecuteNextQuery()
		{
			return _simpleTermQueue?.Dequeue() == true;
		}

		protected override ICollection OnSimpleIndexedTermInFilterExecute(ICollection values)
		{
			// The queue is created from these values on first use and then kept; later calls
			// return its current values without using the new ones.
			return (_simpleTermQueue ??= new ReaderQueue(this, values)).Current;
		}
	}
}
