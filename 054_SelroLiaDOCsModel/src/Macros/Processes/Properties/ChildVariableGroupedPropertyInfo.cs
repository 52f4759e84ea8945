/*
 * Describes a grouped macro property whose elements are variables of a child procedure, turning
 * one process variable at a time into a LinkedPropertyInfo. The element's select code is the
 * group's SelectCode followed by SelectElementCode formatted with the variable name. The variable
 * is also serialized to XML and stored on the element.
 */
using System;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Macros.Processes.Properties
{
	public sealed class ChildVariableGroupedPropertyInfo : ConnectedGroupedPropertyInfo
	{
		#region Ctor

		private ChildVariableGroupedPropertyInfo(ChildVariableGroupedPropertyInfo source)
			: base(source)
		{
		}

		internal ChildVariableGroupedPropertyInfo(string name, string description, PropertyType type, string selectCode, string selectElementCode)
			: base(name, description, type, selectCode, selectElementCode)
		{
		}

		#endregion

		#region Methods

		public sealed override ConnectedPropertyInfo GetSubProperty(ServerConnection connection, object key)
		{
			// Any key that is not a ProcessVariable, including null, yields null here instead of
			// the exception thrown by the typed overload.
			ProcessVariable variable = key as ProcessVariable;
			if (ReferenceEquals(variable, null))
				return null;

			return GetSubProperty(connection, variable);
		}

		public ConnectedPropertyInfo GetSubProperty(ServerConnection connection, ProcessVariable variable)
		{
			if (ReferenceEquals(variable, null))
				throw new ArgumentNullException("variable");

			// An array variable is exposed as an IEnumerable of its type. For example, an array
			// variable of type int gets the return type IEnumerable<int>.
			Type returnType = variable.IsArray
				? typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(variable.Type)
				: variable.Type;

			return new LinkedPropertyInfo(this, variable.Name, PropertyType.Variable, returnType,
				SelectCode + string.Format(SelectElementCode, variable.Name),
				string.Format(Texts.VariableOfChildrenProcedureText, variable.Name))
			{
				SerializeData = XmlSerializerManager.Serialize(new VariableData((Variable)variable), connection, true, true)
			};
		}

		public sealed override ConnectedPropertyInfo Copy()
		{
			// The copy constructor passes through the base, which carries SelectElementCode over.
			return new ChildVariableGroupedPropertyInfo(this);
		}

		#endregion
	}
}
