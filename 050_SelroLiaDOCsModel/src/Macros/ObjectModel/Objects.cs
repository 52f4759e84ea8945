/*
 * Wraps plain reference objects for macros in an English-named type and a Russian-named twin. Each
 * builds instances only through a factory that returns null for a null object and otherwise reuses
 * a wrapper the MacroContext already holds.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	[TypeInfo(Language.EN, "Reference Object")]
	public class RefObj : ObjectAccessor
	{
		private RefObj(ReferenceObject @object, MacroContext context, ComplexHierarchyLink hierarchyLink)
			: base(@object, context, hierarchyLink)
		{
		}

		public static RefObj CreateInstance(ReferenceObject @object, MacroContext context)
		{
			// Forwards with no hierarchy link.
			return CreateInstance(@object, context, null);
		}

		public static RefObj CreateInstance(ReferenceObject @object, MacroContext context, ComplexHierarchyLink hierarchyLink)
		{
			if (@object == null)
				return null;

			// The lookup uses the object alone, so a cached wrapper comes back as it is and
			// hierarchyLink reaches only a newly built one.
			return context.GetObjectFromContext<RefObj>(@object) ?? new RefObj(@object, context, hierarchyLink);
		}
	}

	[TypeInfo(Language.RU, Key = "RefObj")]
	public class Объект : ObjectAccessor
	{
		private Объект(ReferenceObject @object, MacroContext context, ComplexHierarchyLink hierarchyLink)
			: base(@object, context, hierarchyLink)
		{
		}

		public static Объект CreateInstance(ReferenceObject @object, MacroContext context)
		{
			return CreateInstance(@object, context, null);
		}

		public static Объект CreateInstance(ReferenceObject @object, MacroContext context, ComplexHierarchyLink hierarchyLink)
		{
			if (@object == null)
				return null;

			// Follows the same lookup-then-build order as RefObj.
			return context.GetObjectFromContext<Объект>(@object) ?? new Объект(@object, context, hierarchyLink);
		}
	}
}
