using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// <para lang="ru">Диалог выборов типов объектов</para>
	/// </summary>
	[TypeInfo(Language.RU, "Диалог выбора типов", Key = "SelectClassObjectsDialog")]
	public class ДиалогВыбораТипов : SelectClassObjectsDialogAccessor<ТипОбъекта>
	{
		/// <summary>
		/// <para lang="ru">Заголовок диалога</para>
		/// </summary>
		[Info(Language.RU, "Заголовок")]
		public string Заголовок
		{
			get => Caption;
			set => Caption = value;
		}

		/// <summary>
		/// <para lang="ru">Выбранные типы объектов</para>
		/// </summary>
		[Info(Language.RU, "Выбранные типы")]
		public ТипОбъекта[] ВыбранныеТипы
		{
			get => SelectedClasses;
			set => SelectedClasses = value;
		}

		/// <summary>
		/// <para lang="ru">Типы, доступные для выбора</para>
		/// </summary>
		[Info(Language.RU, "Разрешенные типы")]
		public ТипОбъекта[] РазрешенныеТипы
		{
			get => AllowedClasses;
			set => AllowedClasses = value;
		}

		/// <summary>
		/// <para lang="ru">Выбор абстрактных типов объектов.</para>
		/// </summary>
		[Info(Language.RU, "Выбор абстрактных типов")]
		public bool ВыборАбстрактныхТипов
		{
			get => SelectAbstractClasses;
			set => SelectAbstractClasses = value;
		}

		/// <summary>
		/// <para lang="ru">Выбор методом флажков в диалоге выбора типов объектов.</para>
		/// </summary>
		[Info(Language.RU, "Выбор флажками")]
		public bool ВыборФлажками
		{
			get => CheckboxSelection;
			set => CheckboxSelection = value;
		}

		/// <summary>
		/// <para lang="ru">Автоматический выбор флажков при выборе типов объектов.</para>
		/// </summary>
		[Info(Language.RU, "Авто выбор флажками", Key = "CheckboxesAutoSelection")]
		public bool АвтоВыборФлажками
		{
			get => CheckboxesAutoSelection;
			set => CheckboxesAutoSelection = value;
		}

		/// <summary>
		/// <para lang="ru">Показать диалог.</para>
		/// </summary>
		[Info(Language.RU, "Показать")]
		public bool Показать()
		{
			// Calls the dialog directly; the result is the same as calling the base Show.
			return Dialog.Show();
		}

		/// <summary>
		/// Wraps class objects in ТипОбъекта so that the Russian object model receives
		/// Russian-named types.
		/// </summary>
		protected override ТипОбъекта CreateClassObjectInstance(ClassObject classObject, MacroContext context)
			=> ТипОбъекта.CreateInstance(classObject, context);
	}
}
