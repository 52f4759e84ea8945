/*
 * Describes one sub-property for each process variable under a grouped connected property. The
 * object-keyed lookup filters out keys that are not ProcessVariable, and the typed overload builds
 * a LinkedPropertyInfo with this group as its parent. Copy goes through the private copy
 * constructor.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Macros.Processes.Properties
{
	[Serializable]
	public sealed class VariableGroupedPropertyInfo : ConnectedGroupedPropertyInfo
	{
		private VariableGroupedPropertyInfo(VariableGroupedPropertyInfo source)
			: base(source)
		{
		}

		internal VariableGroupedPropertyInfo(
			string name,
			string description,
			PropertyType type,
			string selectCode,
			string selectElementCode)
			: base(
				name,
				description,
				type,
				selectCode,
				selectElementCode)
		{
		}

		public override ConnectedPropertyInfo GetSubProperty(ServerConnection connection, object key)
		{
			// Keys that are not ProcessVariable, including null, yield null instead of an
			// exception.
			ProcessVariable variable = key as ProcessVariable;

			if (variable == null)
				return null;

			return GetSubProperty(connection, variable);
		}

		public ConnectedPropertyInfo GetSubProperty(ServerConnection connection, ProcessVariable variable)
		{
			// Unlike the object overload, a null variable here throws.
			if (variable == null)
				throw new ArgumentNullException(nameof(variable));

			// An array variable of type int becomes IEnumerable<int>. The select code is the
			// group's SelectCode followed by SelectElementCode formatted with the variable name.
			// The variable's data is serialized with the connection into SerializeData.
			return
				new LinkedPropertyInfo(
					this,
					variable.Name,
					PropertyType.Variable,
					variable.IsArray ? typeof(IEnumerable<>).MakeGenericType(variable.Type) : variable.Type,
					SelectCode + String.Format(SelectElementCode, variable.Name),
					String.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.VariableOfText, variable.Name))
					{
						SerializeData = XmlSerializerManager.Serialize(new VariableData(variable), connection, true, true)
					};
		}

		public override ConnectedPropertyInfo Copy()
		{
			return new VariableGroupedPropertyInfo(this);
		}

	}
}
