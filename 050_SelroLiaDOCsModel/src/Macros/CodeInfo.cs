using System;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Описание кода макроса: тип кода, язык программирования и версия формата. Записывается в
	/// заголовок кода в виде "Тип;Язык;Версия", например "Flowchart;VisualBasic;10".
	/// </summary>
	public readonly struct CodeInfo
	{
		private const char _separator = ';';

		public CodeInfo(CodeType codeType, ProgrammingLanguage language, int version)
		{
			CodeType = codeType;
			Language = language;
			Version = version;
		}

		/// <summary>
		/// Тип кода.
		/// </summary>
		public CodeType CodeType { get; }

		/// <summary>
		/// Язык программирования.
		/// </summary>
		public ProgrammingLanguage Language { get; }

		/// <summary>
		/// Версия формата кода.
		/// </summary>
		public int Version { get; }

		public override string ToString()
		{
			return string.Join(_separator.ToString(), CodeType, Language, Version);
		}

		/// <summary>
		/// Читает описание, записанное <see cref="ToString"/>; false, если текст не в этом виде.
		/// </summary>
		public static bool TryParse(string text, out CodeInfo codeInfo)
		{
			codeInfo = default;

			var parts = text?.Split(_separator);
			if (parts == null || parts.Length != 3)
				return false;

			if (!Enum.TryParse(parts[0].Trim(), out CodeType codeType)
				|| !Enum.TryParse(parts[1].Trim(), out ProgrammingLanguage language)
				|| !int.TryParse(parts[2].Trim(), out var version))
				return false;

			codeInfo = new CodeInfo(codeType, language, version);
			return true;
		}
	}
}
