using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	/// <summary>
	/// Базовый класс события, связанному с операцией над объектами ссылочного справочника
	/// </summary>
	public abstract class DesktopObjectOperationEventArgs : IGatewayEventArgs
	{
		/// <summary>
		/// Базовый класс события, связанному с операцией над объектами ссылочного справочника
		/// </summary>
		/// <param name="referenceGroupId">Идентификатор справочника</param>
		/// <param name="objectIds">Коллекция изменённых объектов</param>
		protected DesktopObjectOperationEventArgs(Int32 referenceGroupId, IReadOnlyCollection<Int32> objectIds)
		{
			// The directory id is stored as given; zero or negative values are not rejected here.
			ReferenceGroupId = referenceGroupId;
			// A null collection is refused so subscribers can enumerate ObjectIds without a null
			// check; an empty one is accepted.
			ObjectIds = objectIds ?? throw new ArgumentNullException(nameof(objectIds));
		}

		/// <summary>
		/// Идентификатор справочника
		/// </summary>
		public Int32 ReferenceGroupId { get; }
		
		/// <summary>
		/// Коллекция изменённых объектов
		/// </summary>
		public IReadOnlyCollection<Int32> ObjectIds { get; }
	}
}
