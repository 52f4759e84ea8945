namespace SelroLia.Model.Technology.TechnologyDependencies.Interfaces
{
	/// <summary>
	/// Public, while the scheme helper interfaces beside it (desktop, save, factory, vertex
	/// filling) are internal.
	/// </summary>
	public interface IDependenciesSchemeService
	{
		/// <summary>
		/// Создает графовую матрицу на основе переданного рабочего пространства.
		/// Из Scheme получает: фигуры, линии. Заполняет <br/>
		/// - Name - для фигур
		/// - FromObject - для линий
		/// <br/>
		/// - ToObject - для линий
		/// <br/>
		/// Остальные <b>не заполняет</b>- берет всю информацию из БД
		/// </summary>
		/// <param name="supportNetGraphObject">Рабочее пространство</param>
		void CreateNetGraph(ISupportNetGraph supportNetGraphObject);

        /// <summary>
        /// Заполняет не заполненные зависимости связей между точками графа,
        /// которые были созданы вручную. Т.е. создает линию без содержимого - заполняет ее данными по умолчанию
        /// </summary>
		/// <param name="supportNetGraphObject">Рабочее пространство</param>
        void FillEmptyDependencies(ISupportNetGraph supportNetGraphObject);
	}
}
