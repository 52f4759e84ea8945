/*
 * Collects every location reference visible from an environment by walking the Parent chain,
 * innermost scope first, into a read-only list. A null starting environment throws
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Extensions
{
	public static class LocationReferenceEnvironmentExtensions
	{
		public static IEnumerable<LocationReference> GetAvailableLocationReferences(this LocationReferenceEnvironment environment)
		{
			if (environment == null)
				throw new ArgumentNullException(nameof(environment));

			List<LocationReference> names = new List<LocationReference>();
			while (environment != null)
			{
				names.AddRange(environment.GetLocationReferences());
				environment = environment.Parent;
			}

			return names.AsReadOnly();
		}
	}
}
