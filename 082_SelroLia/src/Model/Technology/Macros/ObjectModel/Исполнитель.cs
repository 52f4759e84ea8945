/*
 * Presents a technological worker's parameters provider to macros as Исполнитель. It uses the same
 * pattern: context lookup first, then construction, with casts to and from Объект. It also adds a
 * Профессия property that wraps the provider's profession for macro use.
 */
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	using DOCs.Model.Macros;
	using DOCs.Model.Macros.ObjectModel;
	using DOCs.Model.Macros.ObjectModel.HierarchyControl;
	using DOCs.Model.Macros.ObjectModel.SelroLiaDocuments;
	using DOCs.Model.Macros.ObjectModel.Types;
	using DOCs.Model.References;
	
	[TypeInfo(Language.RU)]
	public class Исполнитель : TechnologicalWorkerAccessor
	{
		private Исполнитель(ObjectAccessor source) : base(source) { }
		
		private Исполнитель(ITechnologicalWorkerParametersProvider @object, MacroContext context) : base(@object, context) { }
		
		public static Исполнитель CreateInstance(ITechnologicalWorkerParametersProvider @object, MacroContext context)
		{
			if (@object == null)
				return null;
			
			// The provider must also be a ReferenceObject, because this explicit cast is what keys
			// the context lookup. If it is not one, the cast throws InvalidCastException before
			// any wrapper is created.
			return context.GetObjectFromContext<Исполнитель>((ReferenceObject)@object, (ComplexHierarchyLink)null) ?? new Исполнитель(@object, context);
		}
		
		private static Исполнитель CreateInstance(ObjectAccessor source, MacroContext context)
		{
			return context.GetObjectFromContext<Исполнитель>(source) ?? new Исполнитель(source);
		}
		
		[Info(Language.RU)]
		public Объект Профессия { get { return SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance(this.ParametersProvider.Profession, this.Context); } }
		
		
		[Info(Language.RU)]
		public static explicit operator Исполнитель(Объект @object)
		{
			// Only objects implementing ITechnologicalWorkerParametersProvider pass the predicate,
			// and a null Объект yields null.
			return ((ObjectAccessor)@object)?.CastTo<Исполнитель>(obj => obj is ITechnologicalWorkerParametersProvider, CreateInstance);
		}
		public static implicit operator Объект(Исполнитель @object)
		{
			return @object?.CastFrom<Объект>(SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance);
		}
		
		
	}
	
}
