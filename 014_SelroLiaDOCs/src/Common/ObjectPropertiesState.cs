using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Values of the named properties of an object, taken at one moment (by property name).
	/// </summary>
	public class ObjectPropertiesState : Dictionary<string, object>
	{
		/// <summary>
		/// Records the current values of the given properties of obj. A null object records nothing.
		/// </summary>
		public void PutObject(IEnumerable<string> propertyNames, object obj)
		{
			if (obj == null || propertyNames == null)
				return;

			foreach (var name in propertyNames)
				this[name] = ObjectStatesDelta.GetPropertyValue(obj, name);
		}
	}
}
