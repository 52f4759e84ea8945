using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel
{
	/// <summary>
	/// Представляет объект-обертку для объекта модели процесса в контексте макроса.
	/// </summary>
	[TypeInfo( Language.EN, Key = "ProcessObj" )]
	public class Процесс : ProcessObjectAccessor
	{
		#region Конструкторы

		private Процесс( ProcessReferenceObject @object, Events.Contexts.EventContext context )
			: base( @object, context )
		{
		}

		private Процесс( ObjectAccessor source )
			: base( source )
		{
		}
		#endregion

		#region Доступ

		/// <summary>
		/// Создает новый экземпляр объекта-обертки по объекту модели.<br/>
		/// Если такого объекта-обертки нет в контексте, то создается новый.
		/// </summary>
		/// <param name="object">Объект модели.</param>
		/// <param name="context">Контекст выполняемого макроса.</param>
		public static Процесс CreateInstance( ProcessReferenceObject @object, Events.Contexts.EventContext context )
		{
			// A null model object yields null, not a wrapper.
			if ( @object == null )
				return null;

			// Reuse the wrapper already held in the macro context for this model object, so
			// repeated requests return the same wrapper; only when none exists is a new one built.
			return context.GetObjectFromContext<Процесс>( @object ) ?? new Процесс( @object, context );
		}

		private static Процесс CreateInstance( ObjectAccessor source, MacroContext context )
		{
			return context.GetObjectFromContext<Процесс>( source ) ?? new Процесс( source );
		}

		/// <summary>
		/// Осуществляет явное преобразование из объекта-обертки общего вида в объект-обертку процесса.
		/// </summary>
		/// <param name="object">Объект-обертка.</param>
		public static explicit operator Процесс( Объект @object )
		{
			// The predicate accepts only wrappers whose model object is a ProcessReferenceObject;
			// the private CreateInstance overload serves as the factory.
			return @object?.CastTo<Процесс>( obj => obj is ProcessReferenceObject, CreateInstance );
		}

		/// <summary>
		/// Осуществляет неявное преобразование из объекта-обертки процесса в объект-обертку общего вида.
		/// </summary>
		/// <param name="object">Объект-обертка процесса.</param>
		public static implicit operator Объект( Процесс @object )
		{
			// A null process wrapper converts to null.
			return @object?.CastFrom<Объект>( Объект.CreateInstance );
		}
		#endregion
	}
}
