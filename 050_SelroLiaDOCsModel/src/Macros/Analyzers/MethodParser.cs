using System;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	/// <summary>
	/// Методы точек входа.
	/// </summary>
	internal static class MethodParser
	{
		/// <summary>
		/// Получает тела методов точек входа.
		/// </summary>
		/// <param name="code">Весь код.</param>
		/// <param name="entryPoint">Название методы.</param>
		/// <returns>Тело метода точки входа.</returns>
		public static string Get(string code, string entryPoint)
		{
			try
			{
				// The leading space stops matches inside longer names ending with the same text.
				string signature = ' ' + entryPoint.Trim();
				int i = 0;
				char c;
				bool signatureFind;
				do
				{
					// Позиция
					i = code.IndexOf(signature, i);
					if (i == -1)
						return null;

					int j = i + signature.Length;
					// Открывающая скобка
					signatureFind = true;
					// Out-of-range indexes throw and are caught below, so truncated code gives
					// null.
					while (true)
					{
						c = code[j];
						if (c != ' ')
							break;

						j++;
					}

					if (c != '(')
						signatureFind = false;

					// A match not followed by "(" or a match with arguments moves the search on.
					if (!signatureFind)
					{
						i = j;
						continue;
					}

					// Закрывающая скобка
					i = j + 1;
					while (true)
					{
						c = code[i];
						if (c != ' ')
							break;

						i++;
					}

					if (c != ')')
						signatureFind = false;

					i++;
				} while (!signatureFind);

				TrimSpace(code, ref i);
				
				c = code[i];
				int k = 0;

				int startCodeIndex;
				// Вход в код без стрелки.
				if (c == '{')
                {
					// Стартовый символ {. Не берём.
					i++;
					TrimSpace(code, ref i);
					startCodeIndex = i;
					// Вложенность кода в коде.
					int braces = 0;
					while (true)
					{
						c = code[i];
						if (c == '}')
						{
							if (braces <= 0)
								break;

							braces--;
						}
						else if (c == '{')
							braces++;

						i++;
						k++;
					}
				}
				// Вход в код со стрелкой
				else if (c == '=' && code[i + 1] == '>')
                {
					// Стартовый символ стрелка =>. Не берём.
					i += 2;
					TrimSpace(code, ref i);
					startCodeIndex = i;

					while (true)
					{
						c = code[i];
						if (c == ';')
							break;

						i++;
						k++;
					}
				}
				// Конец записи
				else
					return null;

				return code.Substring(startCodeIndex, k);
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Skips spaces only; tabs and line breaks stop it.
		/// </summary>
		private static void TrimSpace(string code, ref int index)
		{
			while (true)
			{
				if (code[index] != ' ')
					break;

				index++;
			}
		}
	}

}
