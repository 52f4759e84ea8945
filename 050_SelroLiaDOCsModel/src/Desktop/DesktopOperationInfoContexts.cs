/*
 * Provides typed contexts that describe extra information for a desktop operation. The abstract
 * Type property lets callers tell which concrete context they hold before casting.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Desktop
{
	public abstract class DesktopOperationInfoContext
	{
		public abstract DesktopOperationInfoContextType Type { get; }
	}

	public class MoveFileReferenceObjectToStorageContext : DesktopOperationInfoContext
	{
		public MoveFileReferenceObjectToStorageContext(List<int> objectIds)
		{
			// Copies the ids into a set, so duplicates collapse and later changes to the caller's
			// list are not seen. A null list is rejected.
			CheckedOutObjectsWithChangedStorage = objectIds is not null
				? new HashSet<int>(objectIds)
				: throw new ArgumentNullException(nameof(objectIds));
		}

		public HashSet<int> CheckedOutObjectsWithChangedStorage { get; }

		public override DesktopOperationInfoContextType Type => DesktopOperationInfoContextType.MoveFileReferenceObjectToStorage;
	}
}
