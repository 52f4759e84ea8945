namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Класс хранит свойства компилируемого кода.
	/// </summary>
	public class SourceCode
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="SourceCode"/> со значением компилируемого кода, указанным в <paramref name="code"/>.
		/// </summary>
		/// <param name="code">Компилируемый код.</param>
		public SourceCode(string code)
		{
			Code = code;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="SourceCode"/> со значениями, указанными в параметрах.
		/// </summary>
		/// <param name="code">Компилируемый код.</param>
		/// <param name="source">Путь к файлу, если компилируемый код получен из файла.</param>
		public SourceCode(string code, string source) : this(code)
		{
			// Source stays null when the code did not come from a file.
			Source = source;
		}

		/// <summary>
		/// Возвращает компилируемый код.
		/// </summary>
		public string Code { get; }

		/// <summary>
		/// Возвращает путь к файлу, если компилируемый код получен из файла.
		/// </summary>
		public string Source { get; internal set; }
	}
}
