/*
 * Describes one stage parameter of an object (stage, user, start or end date, actuality) as a leaf
 * search-path item under a stages item. For each parameter it chooses comparison operators,
 * converts term values to what the server search expects, and serializes and parses term values by
 * id, guid or name. Stage ids become plain ints and dates and flags become DateTime or bool. Stage
 * and user lookups go through the connection of the path's master group, so the item must belong
 * to a path. Equality and hash depend only on the parameter, not on the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Элемент пути для параметров этапа объекта.
	/// </summary>
	public class ObjectStageParameterPathItem : PathItem
	{
		internal ObjectStageParameterPathItem(ObjectStagesPathItem parent, ObjectStageParameter parameter)
			: base(parent)
		{
			Parameter = parameter;
		}

		public override IconImage Icon => ParameterInfo.DefaultIcon;

		public override string Name => Parameter.GetName();

		public ObjectStageParameter Parameter { get; }

		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

		public override PathItemType Type => PathItemType.ObjectStageParameter;

		internal override bool Serializable => true;

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent is null)
				throw new ArgumentNullException(nameof(parent));

			// Finds the sibling with the same parameter under the given parent; throws with the
			// parameter name if there is none.
			return parent.FindChildItem<ObjectStageParameterPathItem>(Parameter, items => items.FirstOrDefault(x => x.Parameter == Parameter))
				?? throw new InvalidOperationException(Parameter.EnumToString());
		}

		/// <summary>
		/// Every value is accepted here; the conversion methods below do the checking.
		/// </summary>
		internal override bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
		{
			return true;
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			return mode == ObjectSerializationMode.Name
				? Name
				: Parameter.EnumToString();
		}

		internal override void AddToSearchField(SearchField searchField)
		{
			// Only the parameter id is set; the group id and search target come from
			// ObjectStagesPathItem.AddToSearchField.
			searchField.ParameterId = (int)Parameter;
		}

		protected override PathItem Clone(PathItem parent)
		{
			// The parent is cast directly, so cloning under anything but a stages item throws
			// InvalidCastException.
			return new ObjectStageParameterPathItem((ObjectStagesPathItem)parent, Parameter);
		}

		protected override List<PathItem> GetItems()
		{
			// A leaf: it never has children.
			return new List<PathItem>();
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			switch (Parameter)
			{
				// Stage and user allow only equality, null checks and set membership.
				case ObjectStageParameter.Stage:
				case ObjectStageParameter.User:
					return new List<ComparisonOperator>(6)
					{
						ComparisonOperator.Equal,
						ComparisonOperator.NotEqual,
						ComparisonOperator.IsNull,
						ComparisonOperator.IsNotNull,
						ComparisonOperator.IsOneOf,
						ComparisonOperator.IsNotOneOf
					};

				case ObjectStageParameter.StartDate:
				case ObjectStageParameter.EndDate:
					// Dates reuse the operator list of DateTime parameters.
					return ParameterType.DateTime.GetComparisonOperators();

				case ObjectStageParameter.IsActual:
					// Actuality is a flag, so only equality is offered.
					return new List<ComparisonOperator>(1)
					{
						ComparisonOperator.Equal,
					};
			}

			// Reached only for a parameter value not listed above.
			throw new NotSupportedException(Parameter.EnumToString());
		}

		internal override object GetServerTermValue(object value)
		{
			// Stage and user become integer ids, dates become DateTime and actuality becomes bool;
			// other values pass through unchanged.
			switch (Parameter)
			{
				case ObjectStageParameter.Stage:
					return ConvertStageTermValue(value);

				case ObjectStageParameter.User:
					return ConvertUserTermValue(value);

				case ObjectStageParameter.StartDate:
				case ObjectStageParameter.EndDate:
					return ConvertLanguageTypeValue(value, typeof(DateTime));

				case ObjectStageParameter.IsActual:
					return ConvertLanguageTypeValue(value, typeof(bool));

				default:
					return value;
			}
		}

		/// <summary>
		/// An int passes through, a guid is looked up and a Stage gives its Id; an unknown guid or
		/// any other type yields 0, e.g. a Stage with Id 7 gives 7.
		/// </summary>
		private int ConvertStageTermValue(object value) => value switch
		{
			int id => id,
			Guid guid => Stage.Find(Path.MasterGroup.Connection, guid)?.Id ?? 0,
			Stage stage => stage.Id,
			_ => 0,
		};

		private int ConvertUserTermValue(object value) => value switch
		{
			int id => id,
			Guid guid => Path.MasterGroup.Connection.References.Users.Find(guid)?.Id ?? 0,
			SelroLia.DOCs.Model.References.Users.User user => user.Id,
			_ => 0,
		};

		private object ConvertLanguageTypeValue(object value, Type type)
		{
			// A null value or one already of the target type is returned as is; otherwise
			// Convert.ChangeType is used, e.g. the string "true" becomes true for IsActual, and a
			// failure is rethrown as InvalidCastException naming this item.
			return value == null || value.GetType() == type
				? value
				: TryConvertLanguageTypeValue(value, type);

			object TryConvertLanguageTypeValue(object v, Type t)
			{
				try
				{
					return Convert.ChangeType(v, t);
				}
				catch (Exception exception)
				{
					throw new InvalidCastException(string.Format(Messages.CannotConvertTermValue, Name), exception);
				}
			}
		}

		/// <summary>
		/// The value must be a non-null instance of the parameter's type, because it is cast or
		/// converted to a string directly.
		/// </summary>
		internal override string SerializeTermValue(object value, ObjectSerializationMode mode) => Parameter switch
		{
			ObjectStageParameter.Stage => SerializeStageTermValue((Stage)value, mode),
			ObjectStageParameter.User => SerializeUserTermValue((SelroLia.DOCs.Model.References.Users.User)value, mode),
			ObjectStageParameter.StartDate or ObjectStageParameter.EndDate or ObjectStageParameter.IsActual => value.ToString(),
			_ => throw new NotSupportedException(Parameter.EnumToString()),
		};

		private static string SerializeStageTermValue(Stage stage, ObjectSerializationMode mode) => mode switch
		{
			ObjectSerializationMode.Id => stage.Id.ToString(),
			ObjectSerializationMode.Guid => stage.Guid.ToString(),
			ObjectSerializationMode.Name => stage.Name,
			_ => throw new NotSupportedException(mode.EnumToString()),
		};

		/// <summary>
		/// Name mode writes the user's full name.
		/// </summary>
		private static string SerializeUserTermValue(SelroLia.DOCs.Model.References.Users.User user, ObjectSerializationMode mode) => mode switch
		{
			ObjectSerializationMode.Id => user.Id.ToString(),
			ObjectSerializationMode.Guid => user.Guid.ToString(),
			ObjectSerializationMode.Name => (string)user.FullName,
			_ => throw new NotSupportedException(mode.EnumToString()),
		};

		/// <summary>
		/// A null text gives default(DateTime) for dates and false for IsActual; malformed text
		/// lets the Parse exception propagate.
		/// </summary>
		internal override object ParseTermValue(string value) => Parameter switch
		{
			ObjectStageParameter.Stage => ParseStageValue(value),
			ObjectStageParameter.User => ParseUserValue(value),
			ObjectStageParameter.StartDate or
			ObjectStageParameter.EndDate => value is null ? default(DateTime) : DateTime.Parse(value),
			ObjectStageParameter.IsActual => value is not null && bool.Parse(value),
			_ => throw new NotImplementedException(Parameter.EnumToString()),
		};

		/// <summary>
		/// Tries id, then guid, then name, so "12" is always looked up as id 12 and never as a
		/// stage named "12".
		/// </summary>
		private Stage ParseStageValue(string value)
		{
			if (value is null)
				return null;

			if (int.TryParse(value, out int id))
				return Stage.Find(Path.MasterGroup.Connection, id);

			if (Guid.TryParse(value, out Guid guid))
				return Stage.Find(Path.MasterGroup.Connection, guid);

			return Stage.Find(Path.MasterGroup.Connection, value);
		}

		/// <summary>
		/// Uses the same id, guid, name order as stages, with the name handled by FindUser.
		/// </summary>
		private SelroLia.DOCs.Model.References.ReferenceObject ParseUserValue(string value)
		{
			if (value is null)
				return null;

			var users = Path.MasterGroup.Connection.References.Users;

			if (int.TryParse(value, out int id))
				return users.Find(id);

			if (Guid.TryParse(value, out Guid guid))
				return users.Find(guid);

			return users.FindUser(value);
		}

		protected override bool EqualsCore(PathItem obj) => obj is ObjectStageParameterPathItem item && item.Parameter == Parameter;
		protected override int GetHashCodeCore() => Parameter.GetHashCode();
	}
}
