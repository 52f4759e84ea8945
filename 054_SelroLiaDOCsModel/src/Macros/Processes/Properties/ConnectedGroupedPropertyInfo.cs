/*
 * Base for connected properties that stand for a group of items, registered with return type
 * object[]. It keeps a format string for addressing one element and leaves subclasses to map a key
 * to a per-element sub-property.
 */
using System;

using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Macros.Processes.Properties
{
	public abstract class ConnectedGroupedPropertyInfo : ConnectedPropertyInfo
	{
		public abstract ConnectedPropertyInfo GetSubProperty(ServerConnection connection, object key);

		#region Ctor

		protected ConnectedGroupedPropertyInfo(ConnectedGroupedPropertyInfo source)
			: base(source)
		{
			SelectElementCode = source.SelectElementCode;
		}

		internal ConnectedGroupedPropertyInfo(string name, string description, PropertyType type, string selectCode, string selectElementCode)
			: base(name, description, type, typeof(object[]), selectCode)
		{
			// An empty template is rejected up front because the subclasses format it with each
			// element's name.
			if (string.IsNullOrEmpty(selectElementCode))
				throw new ArgumentNullException("selectElementCode");

			SelectElementCode = selectElementCode;
		}

		#endregion

		#region Properties

		internal string SelectElementCode { get; }

		#endregion
	}
}
