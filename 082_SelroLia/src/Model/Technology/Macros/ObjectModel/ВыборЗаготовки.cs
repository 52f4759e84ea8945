/*
 * Wraps a piece-selection parameters provider so that macros can read its sketch, blank drawing
 * and two parameter lists, create parameters and attach the drawing to a document. Instances come
 * only from the factories or the explicit cast: each one first asks the MacroContext for an
 * existing wrapper of the same object and builds a new one only when none is found. Every member
 * that changes data calls OnChanging before it touches the provider. The creation methods also
 * call OnCreated on the new parameter wrapper.
 */
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	///<summary>
	///Выбор заготовки
	///</summary>
	[TypeInfo(Language.RU, "Выбор заготовки")]
	public class ВыборЗаготовки : PieceSelectionAccessor
	{
		/// <summary>
		/// The constructors are private so that every instance passes through the context lookup in
		/// CreateInstance.
		/// </summary>
		private ВыборЗаготовки(ObjectAccessor source)
			: base(source)
		{
		}
		private ВыборЗаготовки(IPieceSelectionParametersProvider @object, MacroContext context)
			: base(@object, context)
		{
		}
		public static new ВыборЗаготовки CreateInstance(IPieceSelectionParametersProvider @object, MacroContext context)
		{
			// A null provider yields null, not an exception, so callers must check the result.
			if (@object == null)
				return null;

			// The provider is cast through object to ReferenceObject and looked up with a null
			// link, which lets repeated calls for the same object get back the wrapper already
			// cached in the context.
			return context.GetObjectFromContext<ВыборЗаготовки>((ReferenceObject)(object)@object, (ComplexHierarchyLink)null) ?? new ВыборЗаготовки(@object, context);
		}
		private static new ВыборЗаготовки CreateInstance(ObjectAccessor source, MacroContext context)
		{
			// This overload serves as the factory for the explicit conversion below.
			return context.GetObjectFromContext<ВыборЗаготовки>(source) ?? new ВыборЗаготовки(source);
		}
		///<summary>
		///Эскиз
		///</summary>
		[Info(Language.RU)]
		public Объект Эскиз { get { return Объект.CreateInstance((ReferenceObject)ParametersProvider.Sketch, Context); } }
		///<summary>
		///Чертеж заготовки
		///</summary>
		[Info(Language.RU, "Чертеж заготовки")]
		public Объект ЧертежЗаготовки { get { return Объект.CreateInstance((ReferenceObject)ParametersProvider.PieceDrawing, Context); } set {
			// OnChanging runs before the assignment, so it sees the old drawing still in place.
			OnChanging();
			// Because of the as-cast, assigning an object whose underlying reference object is not
			// a FileObject stores null.
			ParametersProvider.PieceDrawing = ((ReferenceObject)(ObjectAccessor)value) as FileObject;
		} }
		///<summary>
		///Параметры
		///</summary>
		[Info(Language.RU)]
		public Параметр[] Параметры { get { return ParametersProvider.Parameters.Select(o => SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(o, Context)).ToArray(); } }
		///<summary>
		///Параметры заготовки
		///</summary>
		[Info(Language.RU, "Параметры заготовки")]
		public Параметр[] ПараметрыЗаготовки { get { return ParametersProvider.PieceParameters.Select(o => SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(o, Context)).ToArray(); } }
		///<summary>
		///Создать параметр
		///</summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info(Language.RU, "Создать параметр", EndsWithSemicolon = true)]
		public Параметр СоздатьПараметр()
		{
			// Forwards with no source parameter, so both public forms share one creation path.
			return СоздатьПараметр((Параметр)null);
		}
		///<summary>
		///Создать параметр (для перегруженной функции)
		///</summary>
		public Параметр СоздатьПараметр(Объект параметр)
		{
			// Converts through Параметр's explicit operator before delegating.
			return СоздатьПараметр((Параметр)параметр);
		}
		///<summary>
		///Создать параметр
		///</summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info(Language.RU, "Создать параметр (параметр)", EndsWithSemicolon = true)]
		public Параметр СоздатьПараметр(Параметр параметр)
		{
			OnChanging();
			// CreateParameter returns a new provider parameter, and wrapping it gives a fresh
			// Параметр each call; OnCreated is called only after wrapping.
			var createdObject = SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(CreateParameter(параметр), Context);
			createdObject.OnCreated();
			return createdObject;
		}
		///<summary>
		///Создать параметр заготовки
		///</summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info(Language.RU, "Создать параметр заготовки", EndsWithSemicolon = true)]
		public Параметр СоздатьПараметрЗаготовки()
		{
			return СоздатьПараметрЗаготовки((Параметр)null);
		}
		///<summary>
		///Создать параметр заготовки (для перегруженной функции)
		///</summary>
		public Параметр СоздатьПараметрЗаготовки(Объект параметр)
		{
			return СоздатьПараметрЗаготовки((Параметр)параметр);
		}
		///<summary>
		///Создать параметр заготовки
		///</summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info(Language.RU, "Создать параметр заготовки (параметр)", EndsWithSemicolon = true)]
		public Параметр СоздатьПараметрЗаготовки(Параметр параметр)
		{
			OnChanging();
			// Same sequence as СоздатьПараметр, but the parameter comes from CreatePieceParameter.
			var createdObject = SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(CreatePieceParameter(параметр), Context);
			createdObject.OnCreated();
			return createdObject;
		}
		
		/// <summary>
		/// Подключить чертеж к документу
		/// </summary>
		[Info(Language.RU, "Подключить чертеж к документу (документ)")]
		public void ПодключитьЧертежКДокументу(Объект документ)
		{
			OnChanging();
			// The last cast to EngineeringDocumentObject throws InvalidCastException if the
			// argument's reference object is of another type.
			AttachDrawingToDocument((EngineeringDocumentObject)(ReferenceObject)(ObjectAccessor)документ);
		}
		[Info(Language.RU)]
		public static explicit operator ВыборЗаготовки(Объект @object)
		{
			if (@object == null)
				return null;

			// The predicate accepts only objects whose reference object implements
			// IPieceSelectionParametersProvider, and the private CreateInstance builds or reuses
			// the wrapper.
			return ((ObjectAccessor)@object).CastTo<ВыборЗаготовки>(obj => (ReferenceObject)obj is IPieceSelectionParametersProvider, CreateInstance);
		}
		public static implicit operator Объект(ВыборЗаготовки @object)
		{
			if (@object == null)
				return null;

			// Converts back through Объект.CreateInstance, so the result is a general Объект for
			// the same underlying data.
			return @object.CastFrom<Объект>(Объект.CreateInstance);
		}
	}
}
