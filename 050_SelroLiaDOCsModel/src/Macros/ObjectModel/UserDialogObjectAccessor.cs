using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.UserDialogs;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Элемент типа 'Пользовательский диалог'
	/// </summary>
	public class UserDialogObjectAccessor : ObjectAccessor
	{
		/// <summary>
		/// Делегат создания объекта
		/// </summary>
		/// <typeparam name="T">Тип элемента</typeparam>
		/// <param name="object">Элемент справочника</param>
		/// <param name="context">Контекст макроса</param>
		/// <returns>Объект пользовательского диалога</returns>
		public delegate T CreateDialogObjectInstanceDelegate<T>(UserDialogObject @object, MacroContext context)
			where T : UserDialogObjectAccessor;

		/// <summary>
		/// Показывать подтверждение при отмене или нет
		/// </summary>
		[Info(Language.EN, "Show Confirmation On Cancel")]
		public bool ShowConfirmationOnCancel { get; set; } = true;

		#region Конструкторы
		/// <summary>
		/// Конструктор объекта полного состава
		/// </summary>
		/// <param name="object">Элемент объекта</param>
		/// <param name="context">Контекст макроса</param>
		protected UserDialogObjectAccessor(UserDialogObject @object, MacroContext context)
			: base(@object, context)
		{
			// Only a new object raises OnCreated, so wrapping an object that already exists does
			// not re-run creation logic.
			if (@object?.IsNew == true)
			{
				(this as ObjectAccessor).OnCreated();
			}
		}

		/// <summary>
		/// Конструктор по исходному объекту
		/// </summary>
		/// <param name="source">Исходный объект</param>
		protected UserDialogObjectAccessor(ObjectAccessor source)
			: base(source)
		{
		}
		#endregion

		/// <summary>
		/// Конструктор с проверкой контекста
		/// </summary>
		/// <param name="object">Элемент объекта</param>
		/// <param name="context">Контекст макроса</param>
		public static UserDialogObjectAccessor CreateInstance(UserDialogObject @object, MacroContext context)
		{
			// A null object yields null instead of an accessor.
			if (@object == null)
				return null;

			// Returns the accessor already cached in the context for this object, so repeated
			// calls share one instance and its Caption and flag settings.
			var cachedInstance = context.GetObjectFromContext<UserDialogObjectAccessor>(@object);

			return cachedInstance ?? new UserDialogObjectAccessor(@object, context);
		}

		#region Свойства и методы
		#region Английский интерфейс
		/// <summary>
		/// Заголовок
		/// </summary>
		[Info(Language.EN, "Caption")]
		public string Caption { get; set; }

		/// <summary>
		/// Показать диалог
		/// </summary>
		[Info(Language.EN, "Show User Dialog")]
		public bool Show()
		{
			// A null or empty Caption falls back to the class name as the dialog title; the cancel
			// confirmation is shown unless ShowConfirmationOnCancel is set to false.
			return Context.ShowObjectPropertyDialog(this, string.IsNullOrEmpty(Caption) ? Class.Name : Caption, false, ShowConfirmationOnCancel);
		}
		#endregion

		#region Русский интерфейс
		/// <summary>
		/// Заголовок
		/// </summary>
		[Info(Language.RU, "Заголовок", Key = "Caption")]
		public string Заголовок
		{
			get => Caption;
			set => Caption = value;
		}

		/// <summary>
		/// Показать диалог
		/// </summary>
		[Info(Language.RU, "Показать диалог", Key = "Show")]
		public bool ПоказатьДиалог()
		{
			return Show();
		}

		/// <summary>
		/// Показывать подтверждение при отмене или нет 
		/// </summary>
		[Info(Language.RU, "Показывать подтверждение при отмене", Key = "ShowConfirmationOnCancel")]
		public bool ПоказыватьПодтверждениеПриОтмене
		{
			get => ShowConfirmationOnCancel;
			set => ShowConfirmationOnCancel = value;
		}
		#endregion
		#endregion
	}
}
