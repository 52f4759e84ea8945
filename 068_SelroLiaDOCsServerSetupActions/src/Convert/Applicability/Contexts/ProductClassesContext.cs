using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts
{
	/// <summary>
	/// Класс объекта с которым ассоциированы продуктовые свойства
	/// </summary>
	internal class ProductClassesContext
	{
		/// <summary>
		/// Stores the four class ids exactly as given; none is checked, so zero or repeated ids
		/// pass through unchanged.
		/// </summary>
		public ProductClassesContext(int projectClassId, int productClassId, int configurationClassId, int modificationClassId)
		{
			ProjectClassId = projectClassId;
			ProductClassId = productClassId;
			ConfigurationClassId = configurationClassId;
			ModificationClassId = modificationClassId;
		}

		/// <summary>
		/// Класс Проекта
		/// </summary>
		public int ProjectClassId { get; }

		/// <summary>
		/// Класс Продукта
		/// </summary>
		public int ProductClassId { get; }

		/// <summary>
		/// Класс Конфигурации
		/// </summary>
		public int ConfigurationClassId { get; }

		/// <summary>
		/// Класс Модификации
		/// </summary>
		public int ModificationClassId { get; }
	}
}
