namespace SelroLia.Model.Technology.TextEditor
{
	/// <summary>
	/// Представляет собой редактор текста. Текст заранее сложен в токены. Перед исполнением операции произодится проверка надо ли удалить новую строку, если она начинает текст заголовка. 
	/// </summary> 
	public interface ITextEditor
	{
		/// <summary>
		/// Вставка строки в текст
		/// </summary>
		/// <param name="selectionStart"></param>
		/// <param name="selectionLength"></param>
		/// <param name="text"></param>
		/// <param name="textToInsert"></param>
		/// <returns></returns>
		string InsertText(int selectionStart, int selectionLength, string text, string textToInsert);
	}
}
