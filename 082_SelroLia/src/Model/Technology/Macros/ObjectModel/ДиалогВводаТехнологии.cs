/*
 * Wraps a user dialog object so macro code can use it as a typed "Диалог ввода технологии" object.
 * TechnologyInputDialogAccessor is the base accessor, and ДиалогВводаТехнологии adds factories
 * that first ask the macro context for an existing wrapper and only build a new one when none is
 * found. It also adds conversions to and from the generic Объект.
 */
namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	using DOCs.Model.Macros;
	using DOCs.Model.Macros.ObjectModel;
	using DOCs.Model.Macros.ObjectModel.Reporting.ExportToExcel;
	using DOCs.Model.Macros.ObjectModel.SelroLiaDocuments;
	using DOCs.Model.Macros.ObjectModel.Types;
	using DOCs.Model.References;
	using DOCs.Model.References.UserDialogs;
	
	public class TechnologyInputDialogAccessor : UserDialogObjectAccessor
	{
		internal TechnologyInputDialogAccessor(SelroLia.DOCs.Model.References.UserDialogs.UserDialogObject @object, MacroContext context) : base(@object, context) { }
		protected TechnologyInputDialogAccessor(ObjectAccessor source) : base(source) { }
	}
	
	[TypeInfo(Language.RU, "Диалог ввода технологии")]
	public class ДиалогВводаТехнологии : TechnologyInputDialogAccessor
	{
		private ДиалогВводаТехнологии(UserDialogObject @object, MacroContext context) : base(@object, context) { }
		private ДиалогВводаТехнологии(ObjectAccessor source) : base(source) { }
		
		public static ДиалогВводаТехнологии CreateInstance(UserDialogObject @object, MacroContext context)
		{
			// A null dialog gives a null wrapper instead of an accessor around nothing.
			if (@object == null)
				return null;
			
			return context.GetObjectFromContext<ДиалогВводаТехнологии>(@object, (ComplexHierarchyLink)null) ?? new ДиалогВводаТехнологии(@object, context);
		}
		
		private static ДиалогВводаТехнологии CreateInstance(ObjectAccessor source, MacroContext context)
		{
			// Used by the explicit cast below: it returns the wrapper the context already holds
			// for this source, and otherwise builds one that copies the source accessor.
			return context.GetObjectFromContext<ДиалогВводаТехнологии>(source) ?? new ДиалогВводаТехнологии(source);
		}
		

		[Info(Language.RU)]
		public static explicit operator ДиалогВводаТехнологии(Объект @object)
		{
			// A null Объект gives null through the ?. operator. The predicate admits only
			// underlying UserDialogObject instances, and the method group picks the private
			// ObjectAccessor overload of CreateInstance.
			return ((ObjectAccessor)@object)?.CastTo<ДиалогВводаТехнологии>(obj => obj is SelroLia.DOCs.Model.References.UserDialogs.UserDialogObject, CreateInstance);
		}
		public static implicit operator Объект(ДиалогВводаТехнологии @object)
		{
			return @object?.CastFrom<Объект>(SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance);
		}
		
	}
	
}
