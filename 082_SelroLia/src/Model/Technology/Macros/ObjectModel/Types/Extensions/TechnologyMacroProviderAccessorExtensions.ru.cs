namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions
{
	using SelroLia.DOCs.Model;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Macros.ObjectModel;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Schemes;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Schemes.Attributes;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
	using SelroLia.DOCs.Model.Permissions;
	using SelroLia.DOCs.Model.Recognition;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Categories;
	using SelroLia.DOCs.Model.References.Documents;
	using SelroLia.DOCs.Model.References.Files;
	using SelroLia.DOCs.Model.References.Fragments;
	using SelroLia.DOCs.Model.References.Nomenclature;
	using SelroLia.DOCs.Model.References.Optimization;
	using SelroLia.DOCs.Model.References.PDM;
	using SelroLia.DOCs.Model.References.Sketches;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.References.UserTables;
	using SelroLia.DOCs.Model.References.Variants;
	using SelroLia.DOCs.Model.References.Works;
	using SelroLia.DOCs.Model.Search;

	/// <summary>
	/// Класс, расширяющий функциональность типа <see cref="TechnologyMacroProvider"/> дополнительными методами.
	/// </summary>
	public static class TechnologyMacroProviderAccessorExtensions
	{
		/// <summary>
		/// Возвращает текущий технологический процесс.
		/// </summary>
		/// <returns>Текущий технологический процесс.</returns>
		public static TechnologicalProcessAccessor GetCurrentTechnologicalProcess(this TechnologyMacroProvider macroProvider)
		{
			var context = AccessorManager.Culture;

			// The result is taken straight from the provider and may be null when no plan is
			// current.
			return macroProvider.ТекущийТехпроцесс;
		}

		/// <summary>
		/// Возвращает текущую технологическую операцию.
		/// </summary>
		/// <returns>Текущая технологическая операция.</returns>
		public static TechnologicalOperationAccessor GetCurrentTechnologicalOperation(this TechnologyMacroProvider macroProvider)
		{
			var context = AccessorManager.Culture;

			return macroProvider.ТекущаяОперация;
		}

		/// <summary>
		/// Возвращает текущий переход.
		/// </summary>
		/// <returns>Текущий переход.</returns>
		public static TechnologicalStepAccessor GetCurrentTechnologicalStep(this TechnologyMacroProvider macroProvider)
		{
			var context = AccessorManager.Culture;

			return macroProvider.ТекущийПереход;
		}

		/// <summary>
		/// Возвращает текущую заготовку выбора.
		/// </summary>
		/// <returns>Заготовка выбора.</returns>
		public static PieceSelectionAccessor GetCurrentPieceSelection(this TechnologyMacroProvider macroProvider)
		{
			var context = AccessorManager.Culture;

			return macroProvider.ТекущийВыборЗаготовки;
		}

		/// <summary>
		/// Создаёт диалог ввода технологии на базе переданного имени класса объекта.
		/// </summary>
		/// <param name="classObjectName">Имя класса объекта.</param>
		/// <returns>Созданный диалог ввода технологии.</returns>
		public static TechnologyInputDialogAccessor CreateTechnologyInputDialog(this TechnologyMacroProvider macroProvider, string classObjectName)
		{
			var context = AccessorManager.Culture;

			// The class name is passed through unchecked to СоздатьДиалогТехнологии.
			return macroProvider.СоздатьДиалогТехнологии(classObjectName);
		}
	}
}
