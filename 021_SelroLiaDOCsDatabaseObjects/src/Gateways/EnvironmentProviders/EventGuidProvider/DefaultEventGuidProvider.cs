/*
 * Creates a new random Guid on each call, so every event gets its own identifier.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider
{
	/// <exclude />
	public class DefaultEventGuidProvider : IEventGuidProvider
	{
		/// <exclude />
		public Guid GetEventGuid()
		{
			return Guid.NewGuid();
		}
	}
}
