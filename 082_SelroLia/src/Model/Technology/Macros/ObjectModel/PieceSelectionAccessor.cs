using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.StandardAttributes;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	/// <summary>
	/// Класс доступа к объектам справочника нвп "Типпредставитель"
	/// </summary>
	public abstract class PieceSelectionAccessor : TechnologicalObjectAccessor<IPieceSelectionParametersProvider>
	{
		/// <summary>
		/// Конструктор доступа к объекту справочника нвп "Типпредставитель"
		/// </summary>
		/// <param name="source">Объект (владелец) с параметром ссылочного типа</param>
		protected PieceSelectionAccessor( ObjectAccessor source )
			: base( source )
		{
		}
		/// <summary>
		/// Конструктор доступа к объекту справочника нвп "Типпредставитель"
		/// </summary>
		/// <param name="object">Объект справочника</param>
		/// <param name="context">Контекст вычисления</param>
		protected PieceSelectionAccessor( IPieceSelectionParametersProvider @object, MacroContext context )
			: base( @object, context )
		{
		}

		/// <summary>
		/// Создание нового параметра
		/// </summary>
		/// <param name="prototype">Параметр прототипа</param>
		protected ITechnologicalParameterParametersProvider CreateParameter( TechnologicalParameterAccessor prototype = null )
		{
			// When no prototype is given, null is passed on to the provider in place of a
			// prototype.
			return ParametersProvider.CreateParameter( prototype == null ? null : prototype.ParametersProvider );
		}

		/// <summary>
		/// Создание нового Параметра детали
		/// </summary>
		/// <param name="prototype">Параметр прототипа</param>
		protected ITechnologicalParameterParametersProvider CreatePieceParameter( TechnologicalParameterAccessor prototype = null )
		{
			// Same as CreateParameter, but goes through the provider's piece-parameter creation.
			return ParametersProvider.CreatePieceParameter( prototype == null ? null : prototype.ParametersProvider );
		}

		/// <summary>
		/// Присоединить чертеж к документу
		/// </summary>
		protected void AttachDrawingToDocument( EngineeringDocumentObject document )
		{
			// Delegates the attachment to the provider behind this accessor.
			ParametersProvider.AttachDrawingToDocument( document );
		}
	}
}
