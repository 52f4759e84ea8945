/*
 * A ClientReferenceChildsCache with identical construction; GetObjectsHasChildren disposes caches
 * of this type after use and leaves all others alive.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>Объект временного кэша.</summary>
	public sealed class TempClientReferenceChildsCache : ClientReferenceChildsCache
	{
		public TempClientReferenceChildsCache(
			Int32 maxLifeTimeSeconds,
			Int32 clientViewId,
			int referenceId,
			bool supportsClasses,
			bool supportsDesktop) :
			base(
				maxLifeTimeSeconds,
				clientViewId,
				referenceId,
				supportsClasses,
				supportsDesktop)
		{
		}
	}
}
