/*
 * Works like the child-variable group, but for variables of the parent procedure. Only the display
 * text differs: it comes from VariableOfParentProcedureText. A ProcessVariable key becomes a
 * LinkedPropertyInfo whose select code is SelectCode followed by the formatted SelectElementCode.
 * Its serialized data is the variable written to XML.
 */
using System;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Macros.Processes.Properties
{
	public sealed class ParentVariableGroupedPropertyInfo : ConnectedGroupedPropertyInfo
	{
		#region Ctor

		private ParentVariableGroupedPropertyInfo(ParentVariableGroupedPropertyInfo source)
			: base(source)
		{
		}

		internal ParentVariableGroupedPropertyInfo(string name, string description, PropertyType type, string selectCode, string selectElementCode)
			: base(name, description, type, selectCode, selectElementCode)
		{
		}

		#endregion

		#region Methods

		public sealed override ConnectedPropertyInfo GetSubProperty(ServerConnection connection, object key)
		{
			// Keys that are not process variables give null, which lets callers probe with
			// arbitrary keys. The typed overload throws on null instead.
			ProcessVariable variable = key as ProcessVariable;
			if (ReferenceEquals(variable, null))
				return null;

			return GetSubProperty(connection, variable);
		}

		public ConnectedPropertyInfo GetSubProperty(ServerConnection connection, ProcessVariable variable)
		{
			if (ReferenceEquals(variable, null))
				throw new ArgumentNullException("variable");

			// For example, a non-array variable of type string keeps string as its return type.
			// The same variable marked as an array gets IEnumerable<string>.
			Type returnType = variable.IsArray
				? typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(variable.Type)
				: variable.Type;

			return new LinkedPropertyInfo(this, variable.Name, PropertyType.Variable, returnType,
				SelectCode + string.Format(SelectElementCode, variable.Name),
				string.Format(Texts.VariableOfParentProcedureText, variable.Name))
			{
				SerializeData = XmlSerializerManager.Serialize(new VariableData((Variable)variable), connection, true, true)
			};
		}

		public sealed override ConnectedPropertyInfo Copy()
		{
			// Goes through the private copy constructor; the base constructor copies
			// SelectElementCode.
			return new ParentVariableGroupedPropertyInfo(this);
		}

		#endregion
	}
}
