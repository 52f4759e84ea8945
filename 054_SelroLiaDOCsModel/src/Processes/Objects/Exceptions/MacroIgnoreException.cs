using System;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Исключение-маркер, обозначающее команду обработчику исключений проигнорировать данное исключение и продолжить выполнение макроса
	/// </summary>
	sealed class MacroIgnoreException : Exception
	{
		/// <summary>
		/// Walks the InnerException chain, so a marker wrapped at any depth still counts; null ends
		/// the search with false.
		/// </summary>
		public static bool ContainsIn(Exception exception)
		{
			if (exception is null)
				return false;

			if (exception is MacroIgnoreException)
				return true;

			return ContainsIn(exception.InnerException);
		}
	}
}
