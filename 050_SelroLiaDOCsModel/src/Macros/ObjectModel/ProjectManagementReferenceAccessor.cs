using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Класс, представляющий доступ к классу ReferenceObject и дополняющий его методами Планирования.
	/// </summary>
	public class ProjectManagementReferenceAccessor : MarshalByRefObject
	{
		/// <summary>
		/// Создает новый объект <see cref="ProjectManagementReferenceAccessor"/>.
		/// </summary>
		internal ProjectManagementReferenceAccessor()
		{
		}

		/// <summary>
		/// Получает контекст выполнения макроса.
		/// </summary>
		internal MacroContext Context { get; private set; }

		/// <summary>
		/// This must run before any Open method; until then Context is null.
		/// </summary>
		internal void Initialize( MacroContext macroContext )
		{
			Context = macroContext;

			Context.Register( this );
		}

		/// <inheritdoc/>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Открывает окно "Редактор проекта" для указанного объекта вида "Проекты".
		/// </summary>
		/// <param name="projects">Объекты-проекты.</param>
		/// <param name="view">Имя вида Планирования, которое следует активизировать при открытии. Если вид не указан, то включается активный.</param>
		/// <param name="style">Имя стиля Планирования, которое следует применить при открытии. Если стиль не указан, то включается текущий не сохраняемый стиль.</param>
		/// <remarks>Открытие данного окна выполняется в асинхронном режиме.</remarks>
		/// <example>
		///
		/// Активизация данного метода в асинхронном режиме:
		/// <code language="csharp">
		/// public void Test( RefObj project )
		/// {
		///		if ( project == null )
		///			return;
		///
		///		Message( "Начало" );
		///		Reference.OpenProjectEditor( new RefObjList( ProjectService.Server, new[] { project.Object } ), null );
		///		Message( "Конец" );
		/// }
		/// </code>
		/// Результат выполнения:
		/// =====================
		/// Начало
		/// =====================
		/// Конец
		/// =====================
		///
		///
		/// </example>
		[Info(Language.EN, "Open the Project Editor window")]
		public void OpenProjectEditor( RefObjList projects, string view = null, string style = null)
		{
			// Only the underlying objects are passed on. A null list gives a null array, which the
			// emptiness check below also covers.
			var projectsArray = projects?.Select( x => x.Object ).ToArray();

			// A null or empty list opens nothing and raises no error.
			if ( !projectsArray.IsNullOrEmpty() )
				Context.OpenProjectEditor( projectsArray, view, style );
		}

		/// <summary>
		/// Открывает окно "Использование работ" для указанного объекта вида "Проекты".
		/// </summary>
		/// <param name="project">Объект-проект.</param>
		/// <param name="view">Имя вида Планирования, которое следует активизировать при открытии. Если вид не указан, то включается активный.</param>
		/// <param name="style">Имя стиля Планирования, которое следует применить при открытии. Если стиль не указан, то включается текущий не сохраняемый стиль.</param>
		/// <remarks>Открытие данного окна выполняется в асинхронном режиме.</remarks>
		/// <example>
		///
		/// Активизация данного метода в асинхронном режиме:
		/// <code language="csharp">
		/// public void Test( RefObj project )
		/// {
		///		if ( project == null )
		///			return;
		///
		///		Message( "Начало" );
		///		Reference.OpenWorksUsage( project.Object, null );
		///		Message( "Конец" );
		/// }
		/// </code>
		/// Результат выполнения:
		/// =====================
		/// Начало
		/// =====================
		/// Конец
		/// =====================
		///
		///
		/// </example>
		[Info(Language.EN, "Open the Works Usage")]
		public void OpenWorksUsage( RefObj project, string view = null, string style = null)
		{
			// A null project is ignored silently rather than raising an error.
			if ( project != null )
				Context.OpenWorksUsage( project.Object, view, style );
		}

		/// <summary>
		/// Открывает окно "Использование ресурсов" для указанных объектов вида "Проекты" или вида "Ресурсы".
		/// </summary>
		/// <param name="project">Объект-проект.</param>
		/// <param name="resource">Объект-ресурс.</param>
		/// <param name="view">Имя вида Планирования, которое следует активизировать при открытии. Если вид не указан, то включается активный.</param>
		/// <param name="style">Имя стиля Планирования, которое следует применить при открытии. Если стиль не указан, то включается текущий не сохраняемый стиль.</param>
		/// <remarks>Допустимо указывать как объекты вида "Проекты", так и вида "Ресурсы", либо объекты обоих видов сразу.
		/// Открытие данного окна выполняется в асинхронном режиме.</remarks>
		/// <example>
		///
		/// Активизация данного метода в асинхронном режиме:
		/// <code language="csharp">
		/// public void Test( RefObj project, RefObj resource )
		/// {
		///		if ( project == null && resource == null )
		///			return;
		///
		///		Message( "Начало" );
		///		Reference.OpenResourcesUsage( project, resource, null );
		///		Message( "Конец" );
		/// }
		/// </code>
		/// Результат выполнения:
		/// =====================
		/// Начало
		/// =====================
		/// Конец
		/// =====================
		///
		///
		/// </example>
		[Info(Language.EN, "Open the Resources Usage")]
		public void OpenResourcesUsage(RefObj project = null, RefObj resource = null, string view = null, string style = null)
		{
			// Either argument alone is enough; only when both are null is the call skipped, and
			// the missing one is passed as null.
			if ( project != null || resource != null )
				Context.OpenResourcesUsage( project?.Object, resource?.Object, view, style );
		}

		#region Russian methods

		/// <summary>
		/// Открывает окно "Редактор проекта" для указанного объекта вида "Проекты".
		/// </summary>
		/// <param name="проекты">Объекты-проекты.</param>
		/// <param name="вид">Имя вида Планирования, которое следует активизировать при открытии. Если вид не указан, то включается активный.</param>
		/// <param name="стиль">Имя стиля Планирования, которое следует применить при открытии. Если стиль не указан, то включается текущий не сохраняемый стиль.</param>
		/// <remarks>Открытие данного окна выполняется в асинхронном режиме.</remarks>
		/// <example>
		///
		/// Активизация данного метода в асинхронном режиме:
		/// <code language="csharp">
		/// public void Test( Объект проект )
		/// {
		///		Сообщить( "Начало" );
		///		Ссылка.ОткрытьРедакторПроектов( new Объекты( СервисПроектов.Сервер, new[] { проект } ), null );
		///		Сообщить( "Конец" );
		/// }
		/// </code>
		/// Результат выполнения:
		/// =====================
		/// Начало
		/// =====================
		/// Конец
		/// =====================
		///
		///
		/// </example>
		[Info( Language.RU, "Открыть редактор проекта", Key = "OpenProjectEditor" )]
		public void ОткрытьРедакторПроектов(Объекты проекты, string вид = null, string стиль = null)
		{
			// This Russian alias repeats the English method's logic instead of delegating to it,
			// so changes must be made in both places.
			var projectsArray = проекты?.Select( x => x.Object ).ToArray();

			if ( !projectsArray.IsNullOrEmpty() )
				Context.OpenProjectEditor( projectsArray, вид, стиль );
		}

		/// <summary>
		/// Открывает окно "Использование работ" для указанного объекта вида "Проекты".
		/// </summary>
		/// <param name="проект">Объект-проект.</param>
		/// <param name="вид">Имя вида Планирования, которое следует активизировать при открытии. Если вид не указан, то включается активный.</param>
		/// <param name="стиль">Имя стиля Планирования, которое следует применить при открытии. Если стиль не указан, то включается текущий не сохраняемый стиль.</param>
		/// <remarks>Открытие данного окна выполняется в асинхронном режиме.</remarks>
		/// <example>
		///
		/// Активизация данного метода в асинхронном режиме:
		/// <code language="csharp">
		///	public void Test( Объект проект )
		///	{
		///		Сообщить("Начало");
		///		Ссылка.ОткрытьИспользованиеРабот( проект, null );
		///		Сообщить("Конец");
		///	}
		///	</code>
		/// Результат выполнения:
		///	=====================
		///	Начало
		///	=====================
		///	Конец
		///	=====================
		///
		///
		/// </example>
		[Info( Language.RU, "Открыть использование работ", Key = "OpenWorksUsage" )]
		public void ОткрытьИспользованиеРабот(Объект проект, string вид = null, string стиль = null)
		{
			// This repeats the null check of OpenWorksUsage; it is kept separate because the
			// parameter type differs.
			if ( проект != null )
				Context.OpenWorksUsage( проект.Object, вид, стиль );
		}

		/// <summary>
		/// Открывает окно "Использование ресурсов" для указанных объектов вида "Проекты" или вида "Ресурсы".
		/// </summary>
		/// <param name="проект">Объект-проект.</param>
		/// <param name="ресурс">Объект-ресурс.</param>
		/// <param name="вид">Имя вида Планирования, которое следует активизировать при открытии. Если вид не указан, то включается активный.</param>
		/// <param name="стиль">Имя стиля Планирования, которое следует применить при открытии. Если стиль не указан, то включается текущий не сохраняемый стиль.</param>
		/// <remarks>Допустимо указывать как объекты вида "Проекты", так и вида "Ресурсы", либо объекты обоих видов сразу.
		/// Открытие данного окна выполняется в асинхронном режиме.</remarks>
		/// <example>
		///
		/// Активизация данного метода в асинхронном режиме:
		/// <code language="csharp">
		///	public void Test( Объект проект, Объект ресурс )
		///	{
		///		Сообщить( "Начало" );
		///		Ссылка.ОткрытьИспользованиеРесурсов( проект, ресурс, null );
		///		Сообщить( "Конец" );
		///	}
		///	</code>
		/// Результат выполнения:
		///	=====================
		///	Начало
		///	=====================
		///	Конец
		///	=====================
		///
		///
		/// </example>
		[Info( Language.RU, "Открыть использование ресурсов", Key = "OpenResourcesUsage" )]
		public void ОткрытьИспользованиеРесурсов(Объект проект = null, Объект ресурс = null, string вид = null, string стиль = null)
		{
			// This mirrors OpenResourcesUsage and skips the call only when both arguments are
			// null.
			if ( проект != null || ресурс != null )
				Context.OpenResourcesUsage( проект?.Object, ресурс?.Object, вид, стиль );
		}

		#endregion
	}
}
