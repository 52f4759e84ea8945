using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal static class FormulaParser
	{
		public static CodeBlock Parse(string code, CodeLanguage[] langs = null)
		{
			// Если формулы нет, то и разбирать нечего
			if (string.IsNullOrEmpty(code))
				return CodeBlock.Null;

			// Если языки не указаны, то поддерживаются все существующие
			if (langs is null)
				langs = ModelCodeLanguage.All;

			// Фрагмент для всей формулы
			CodeFragment word = new CodeFragment(0);
			// Фрагменты нужны для разбора выражений с полными путями.
			List<CodeFragment> words = new List<CodeFragment>() { word };
			// После оператора, пробела или другого разделителя исключаем пробелы
			bool canExcludeSpaces = true;
			// Флаг того, что мы находимся внутри строкового значения
			bool isInsideString = false;
			// Текущее выражение
			CodeBlock codeBlock = null;
			// Индекс скобки, открывшей внутреннее выражение
			int brace = 0;
			// Некоторые операторы занимают по два символа и в таких случаях на второй (следующий) символ нужно зайти снова, но разбирать его уже не нужно
			bool needToMoveNext = false;

			bool allMethods = false;

			// Single pass over the formula, cutting it into words at spaces, dots, operators and
			// the outer brackets.
			for (int i = 0; i < code.Length; i++)
			{
				// Если в предыдущей проходке прошли на несколько символов вперед
				if (needToMoveNext)
				{
					// Пропускаем символ
					word.AppendStart();
					// Сбрасываем флаг
					needToMoveNext = false;
					// Разбирать и идти дальше не надо
					continue;
				}

				char c = code[i];
				switch (c)
				{
					case ' ':

						// Пропускаем пробелы вначале и после операторов и разделителей
						if (canExcludeSpaces)
						{
							word.AppendStart();
							continue;
						}

						// В строковом мы пробелы не удаляем и не разделяем текст
						if (isInsideString || brace > 0)
							break;

						// A leading "return" is dropped as a word, so "return X" parses as "X";
						// this happens only before the first operator or split.
						if (!allMethods && words.Count == 1 && words[0].GetWord(code).Equals("return".AsSpan(), StringComparison.Ordinal))
						{
							WordParser.ResetWords(words, ref word, i);
							continue;
						}

						// An empty trailing fragment is removed before parsing, so a trailing dot
						// or bracket does not produce an empty word.
						PrepareTexts(words, ref word);
						if (!WordParser.TryParseWord(words, ref codeBlock, code, langs))
							return null;

						WordParser.ResetWords(words, ref word, i);
						// Флаг разрешения пропуска пробелов
						allMethods = true;
						canExcludeSpaces = true;

						continue;
					case '\r':
					case '\n':
						if (canExcludeSpaces)
						{
							word.AppendStart();
							continue;
						}
						break;
					case '\"':
						// Инвертируем состояние строкового значения
						isInsideString = !isInsideString;
						// Кавычки не добавляем в слово, они не нужны для разбора
						break;
					case '.':
						// В строковом значении разделители будут добавлены как есть
						// A dot after a whole number is its decimal point, so "1.5" stays one word.
						if (!isInsideString && !(words.Count == 1 && int.TryParse(word.GetWord(code).ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out _)))
						{
							// Добавляем разделённое разделителем слово в коллекцию слов для разбора его части, на случай, если эта часть является типом
							WordParser.AddWordPart(words, ref word, i);
							// Разделительные символы не добавляем в слово
							continue;
						}
						break;
					case ';':
						// В строковом значении переносы строк будут добавлены как есть
						if (isInsideString)
							break;

						// Нужно проверить, что после точки с запятой нет больше кода, кроме переносов, пробелов и других точек с запятой
						for (int j = i + 1; j < code.Length; j++)
						{
							switch (code[j])
							{
								// Пробелы мы пропускаем
								case ' ':
									continue;
								// Повторные точки с запятой тоже пропускаем
								case ';':
									continue;
								// Перевод строки,  общепринятый в Windows
								case '\r':
								// Перевод строки, принятый по умолчанию в Unix и Linux
								case '\n':
									continue;
							}

							// Если код встретился, то значит что-то после
							return null;
						}

						// Это конец разбора. Выходим
						goto finish;
					case '!':
					case '&':
					case '*':
					case '+':
					case '-':
					case '/':
					case '|':
						// Оператор != разбирается как часть слова
						if (c == '!' && code.Length > i + 1 && code[i + 1] == '=')
							break;

						// В строковом значении цифровые операторы будут добавлены как есть
						if (!isInsideString)
						{
							allMethods = true;
							// После оператора разрешим пропуск пробелов
							canExcludeSpaces = true;
							// Предыдущее значение парсим и добавляем в выражение
							if (word.Length > 0 || words.Count > 1)
							{
								PrepareTexts(words, ref word);
								if (!WordParser.TryParseWord(words, ref codeBlock, code, langs))
									return null;

								WordParser.ResetWords(words, ref word, i);
							}
							else
								word.AppendStart();

							// Two-character operators set needToMoveNext, and the next pass skips
							// their second character.
							if (!WordParser.TryParseOperatorWord(c, code, i, ref codeBlock, ref needToMoveNext))
							{
								return null;
							}

							continue;
						}
						break;
					case '?':
						// В строковом значении будет добавлен как есть
						if (!isInsideString)
						{
							// Если нет выражения, то ошибка
							if (codeBlock is null)
								return null;
							// Выражение становится условием тернарного оператора
							codeBlock = new IfOperatorCodeBlock(codeBlock);
							word.AppendStart();
							continue;
						}
						break;
					case ':':
						// В строковом значении будет добавлен как есть
						if (!isInsideString && brace <= 0)
						{
							// Если нет выражения, то ошибка
							if (codeBlock is null)
								return null;

							// A colon is valid only when the enclosing block is a conditional; the
							// branch then continues from it.
							var ifCodeBlock = codeBlock.GetOwner();
							// Если мы не в выражении, то выше ошибки и тернарного оператора быть не может.
							if (ifCodeBlock is IfOperatorCodeBlock)
							{
								codeBlock = ifCodeBlock;
								word.AppendStart();
								continue;
							}

							// Это ошибка
							return null;
						}
						break;
					case '(':
						// Не в строковом выражении
						if (!isInsideString)
						{
							brace++;
							// Это начальная скобка. Нужно добавить слово.
							if (brace == 1)
							{
								WordParser.AddWordPart(words, ref word, i - 1);
								word.Append();
								WordParser.AddWordPart(words, ref word, i);

								continue;
							}
						}
						break;
					case ')':
						// Не в строковом выражении
						if (!isInsideString)
						{
							brace--;
							// Это конечная скобка. Нужно добавить слово.
							if (brace == 0)
							{
								// Empty contents, as in "ToString()", add no fragment between the
								// brackets.
								if (word.Length > 0)
									WordParser.AddWordPart(words, ref word, i - 1);

								word.Append();
								WordParser.AddWordPart(words, ref word, i);
								continue;
							}
						}
						break;
				}

				// Продолжаем набор слова
				word.Append();
				// Запрещаем пропуск пробелов только в случае, если это не конец выражения
				canExcludeSpaces = false;
			}

		finish:;
			PrepareTexts(words, ref word);
			// The last word has no delimiter after it, so it is parsed here.
			if (word.Length > 0 && !WordParser.TryParseWord(words, ref codeBlock, code, langs))
				return null;

			return Check(codeBlock);
		}

		/// <summary>
		/// Drops the current fragment when it is empty and steps back to the previous one; with no
		/// fragments left the reference stays unchanged.
		/// </summary>
		private static void PrepareTexts(List<CodeFragment> texts, ref CodeFragment text)
        {
            if (text.Length == 0 && texts.Count > 0)
			{
				texts.RemoveAt(texts.Count - 1);
				if (texts.Count > 0)
					text = texts[texts.Count - 1];
			}
		}

		private static CodeBlock Check(CodeBlock codeBlock)
		{
			if (codeBlock is null)
				return null;

			// Если нужно, корректируем до корневого состояния
			CodeBlock owner = codeBlock.GetOwner();
			if (owner is not null)
				codeBlock = owner;

			// Проверка на ошибки
			if (!codeBlock.Check())
				return null;

			return codeBlock;
		}
	
	}
}
