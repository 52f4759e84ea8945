/*
 * Groups the stage parameters of a parameter group's objects into a one-to-many path item. Its
 * children are one ObjectStageParameterPathItem per stage parameter. It has no comparison
 * operators of its own, so search runs only through those children. Children can be resolved from
 * an enum name, a display name or an enum value. Building a search field appends the group id and
 * switches the target to object stages, and equality depends only on the group.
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
	/// Элемент пути для параметров этапов объекта.
	/// </summary>
	public class ObjectStagesPathItem : PathItem
	{
		internal const string Id = "$ObjectStages";

		private static readonly IconImage _iconItem = IconImage.Get("Stages_small");

		internal static string DefaultName => Texts.ObjectStages;

		internal ObjectStagesPathItem(ParameterGroup referenceGroup, PathItem parent)
			: base(parent)
		{
			// Throws ArgumentException unless the group supports stages.
			if (!referenceGroup.SupportsStages)
				throw new ArgumentException(nameof(parent));

			Group = referenceGroup;
		}

		public override IconImage Icon => _iconItem;

		public override string Name => DefaultName;

		public ParameterGroup Group { get; }

		/// <summary>
		/// Параметр поддерживается поиском.
		/// </summary>
		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

		public override PathItemType Type => PathItemType.ObjectStages;

		internal override bool Serializable => true;

		public override bool IsOneToMany() => true;

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent is null)
				throw new ArgumentNullException(nameof(parent));

			return parent.FindChildItem<ObjectStagesPathItem>(PathItemType.ObjectStages) ?? throw new InvalidOperationException(PathItemType.ObjectStages.EnumToString());
		}

		internal override string Serialize(ObjectSerializationMode mode) => mode == ObjectSerializationMode.Name 
			? Name
			: Id;

		internal override bool AddItem(string name, bool throwOnError)
		{
			// A text that parses as the enum is matched by parameter; otherwise children are
			// matched by display name.
			ObjectStageParameterPathItem item = FindChildItem<ObjectStageParameterPathItem>(name, items =>
			{
				if (Enum.TryParse(name, out ObjectStageParameter parameter))
					return items.FirstOrDefault(i => i.Parameter == parameter);

				return items.FirstOrDefault(i => i.Name == name);
			});

			if (item != null)
			{
				// A found child is appended to the path; otherwise the base class handles the
				// name.
				Path.Add(item);
				return true;
			}

			return base.AddItem(name, throwOnError);
		}

		protected override PathItem Clone(PathItem parent)
		{
			return new ObjectStagesPathItem(Group, parent);
		}

		protected override List<PathItem> GetItems()
		{
			// Builds one child per enum value, sorted by display name for display.
			return AdvancedEnumsExtensions.EnumHelper<ObjectStageParameter>.AllValues
				.Select(x => new ObjectStageParameterPathItem(this, x))
				.OrderBy(x => x.Name)
				.ToList<PathItem>();
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			// Empty, since the children carry the operators.
			return new List<ComparisonOperator>();
		}

		protected override PathItem TryCreateChildItem(object searchParameter)
		{
			if (searchParameter is string name)
			{
				// Enum.TryParse accepts names and numeric strings, so "1" maps to the value 1;
				// display names are tried only after that fails.
				if (Enum.TryParse(name, out ObjectStageParameter type))
					return new ObjectStageParameterPathItem(this, type);

				foreach (var parameter in AdvancedEnumsExtensions.EnumHelper<ObjectStageParameter>.AllValues)
				{
					if (parameter.GetName() == name)
						return new ObjectStageParameterPathItem(this, parameter);
				}
			}
			else if (searchParameter is ObjectStageParameter type)
			{
				return new ObjectStageParameterPathItem(this, type);
			}

			// Any other input, or a name matching no parameter, yields null.
			return null;
		}

		internal override void AddToSearchField(SearchField searchField)
		{
			searchField.PathToParameter.Add(Group.Id);
			// Redirects the search to object stages; the child then adds the parameter id.
			searchField.SearchTarget = SearchTargets.ObjectStages;
		}

		/// <summary>
		/// Two stages items are equal when they share the same group, whatever their parents.
		/// </summary>
		protected override bool EqualsCore(PathItem obj) => obj is ObjectStagesPathItem item && item.Group == Group;
		protected override int GetHashCodeCore() => Group.GetHashCode();
	}
}
