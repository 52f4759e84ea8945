namespace SelroLia.Model.Technology.TextEditor.Tokens
{
	/// <summary>
	/// Токен разметки текста: один символ текста с его типом и положением в тексте
	/// </summary>
	public class Token
	{
		public Token()
		{
		}

		public Token(TokenType type)
		{
			Type = type;
		}

		/// <summary>
		/// Тип токена
		/// </summary>
		public TokenType Type { get; set; }

		/// <summary>
		/// Текст токена
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Положение токена в тексте
		/// </summary>
		public int StartIndex { get; set; }
	}
}
