using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	public static class FormulaExtensions
    {
		/// <summary>
		/// Добавляет загружаемые атрибуты из формулы для загружаемых объектов.
		/// </summary>
		/// <param name="formulaMacro">Макрос.</param>
		/// <param name="loadSettings">Параметры загружаемых объектов.</param>
		public static void AddToLoadSettings(this FormulaMacro formulaMacro, LoadSettings loadSettings)
		{
			CodeBlock codeBlock = formulaMacro?.CodeBlock;
			if (codeBlock is null)
				return;

			AddToLoadSettings(codeBlock, loadSettings);
		}

		internal static void AddToLoadSettings(this CodeBlock codeBlock, LoadSettings loadSettings)
		{
			// Visits every path block in the tree; blocks whose path was never resolved add
			// nothing.
			PathParser.Process(codeBlock, (PathCodeBlock pathCodeBlock) =>
			{
				pathCodeBlock.Path?.AddToLoadSettings(loadSettings);
			});
		}
	}
}
