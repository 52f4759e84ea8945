/*
 * Returns the same Guid, given at construction, on every call, so each event built through one
 * instance shares a single identifier.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider
{
	/// <exclude />
	public class CustomValueEventGuidProvider : IEventGuidProvider
	{
		/// <exclude />
		public readonly Guid _customEventGuid;

		/// <exclude />
		public CustomValueEventGuidProvider(Guid customEventGuid)
		{
			_customEventGuid = customEventGuid;
		}

		/// <exclude />
		public Guid GetEventGuid()
		{
			return _customEventGuid;
		}
	}
}
