namespace SelroLia.Model.Technology.TextEditor.Tokens
{
	/// <summary>
	/// Тип токена
	/// </summary>
	public enum TokenType
	{
		/// <summary>
		/// After Space = 0 the values are implicit, so each member's number is its position. Dash,
		/// for example, is 7. Inserting a member shifts every later value.
		/// </summary>
		Space = 0,
		Sharp,
		Backslash,
		LeftCurlyBracket,
		RightCurlyBracket,
		NewLine,
		CaretReturn,
		/// <summary>
		/// `-` - `"-"` token string cassette <see cref="SignDesignEditor"/>.
		/// </summary>
		Dash,
		/// <summary>
		/// `_` - `"_"` token string cassette <see cref="SignDesignEditor"/>
		/// </summary>
		Underscore,
		/// <summary>
		/// `:` - `":"` token string cassette <see cref="SignDesignEditor"/>
		/// </summary>
		Colon,
		/// <summary>
		/// `*` - `"*"` token string cassette <see cref="SignDesignEditor"/>
		/// </summary>
		Asterisk,
		Tab,
		/// <summary>
		/// Tilda - Тильда - `~` - `"~"` token string cassette <see cref="SignDesignEditor"/>.
		/// </summary>
		Tilda,
		/// <summary>
		/// Символ апострофа вида `'`, который находится в начале страницы
		/// </summary>
		Apostrophe,
		LeftBracket,
		RightBracket,
		Plus,
		Comma,
		Slash,
		Quotation,
		Exclamation,
		Dot,
		Percent,
		Ampersand,
		Semicolon,
		LessThen,
		GreaterThen,
		Question,
		Address,
		VerticalBar,
		Backtick,
		Circumflex,
		Dollar,
		LeftRoundBracket,
		RightRoundBracket,

		Character,
		/// <summary>
		/// Eof sits mid-list, so its number changes if members are inserted above it.
		/// </summary>
		Eof,
		EqualsSign,
		Table,
		/// <summary>
		/// Token of legacy syntax for static image: ![BASE] (...) .
		/// </summary>
		LegacyImage,
		/// <summary>
		/// Token of syntax for static image: ![BASE] [...] .
		/// </summary>
		Image,
		/// <summary>
		/// Hyperlink token: [...] .
		/// </summary>
		Href,
		/// <summary>
		/// New members go after Digit so that existing numbers stay unchanged.
		/// </summary>
		Digit,
	}
}
