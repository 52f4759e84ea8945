/*
 * Keyword-based model language for formula words. A word that starts with the current-object
 * keyword becomes a path code block, optionally followed by linked-object steps and a parameter
 * step. A word that starts directly with the parameter keyword also becomes a path block. Concrete
 * subclasses only supply the three keywords, and Get picks the shared instance for a language.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal abstract class ModelCodeLanguage : CodeLanguage
	{
		/// <summary>
		/// EN gives the English instance; every other value falls back to Russian.
		/// </summary>
		public static ModelCodeLanguage Get(Language language)
		{
			switch (language)
			{
				case Language.EN:
					return En;
			}

			return Ru;
		}

		public static ModelCodeLanguage Ru { get; } = new ModelRuCodeLanguage();

		public static ModelCodeLanguage En { get; } = new ModelEnCodeLanguage();

		/// <summary>
		/// Ru comes before En in this list.
		/// </summary>
		public static CodeLanguage[] All { get; } = new CodeLanguage[] { Ru, En };

		public abstract string CurrentObject { get; }
		public abstract string LinkedObject { get; }
		public abstract string Parameter { get; }

		/// <summary>
		/// Returns null for a word it does not recognise or whose indexer is malformed. With one
		/// word, the current-object keyword stands alone or carries an indexer directly. With
		/// several words, each later one is a LinkedObject step, a Parameter step or a ToString
		/// call. For CurrentObject . LinkedObject["A"] . LinkedObject["B"] . Parameter["C"], the
		/// link steps build one link path over A then B, and the parameter step ends it.
		/// </summary>
		public override CodeBlock ParseWord(List<CodeFragment> texts, ReadOnlySpan<char> word, string code, out bool canBreak)
		{
			canBreak = false;
			CodeBlock codeBlock = null;

			// Слово объекта
			if (word.StartsWith(CurrentObject.AsSpan()))
			{
				// Это текущий объект
				codeBlock = CodeBlock.CurrentObject;

				// A single word means no dot followed it, so ТекущийОбъект["Name"] is read as a
				// parameter path on the current object.
				if (texts.Count == 1)
				{
					int length = CurrentObject.Length;
					if (word.Length == length)
					{
						return codeBlock;
					}

					if (!TryGetIndexerPath(word, length, out var path))
						return null;

					return new CurrentObjectParameterPathCodeBlock(in path);
				}

				// Указание полного пути написаны без дополнительных пробелов (которые бывают, например, перед скобкой метода/свойства)
				int skipNext = 0;
				for (int i = 1; i < texts.Count; i++)
				{
					// Если нужно пропустить слово
					if (skipNext > 0)
					{
						skipNext--;
						continue;
					}

					word = texts[i].GetWord(code);
					if (word.StartsWith(LinkedObject.AsSpan()))
					{
						int length = LinkedObject.Length;
						if (!TryGetIndexerPath(word, length, out var path))
							return null;

						// The first link step replaces the bare current-object block, and later
						// ones extend the same link path. A link step after any other kind of
						// block returns null.
						if (codeBlock is CurrentObjectCodeBlock)
							codeBlock = new CurrentObjectLinkPathCodeBlock(in path);
						else
						{
							if (codeBlock is not CurrentObjectLinkPathCodeBlock currentObjectLinkPathCodeBlock)
								return null;

							currentObjectLinkPathCodeBlock.AddPath(in path);
						}
					}
					else if (word.StartsWith(Parameter.AsSpan()))
					{
						if (!TryGetIndexerPath(word, Parameter.Length, out var path))
							return null;

						// A parameter step that follows a link path keeps that path as its prefix.
						if (codeBlock is CurrentObjectCodeBlock)
							codeBlock = new CurrentObjectParameterPathCodeBlock(in path);
						else
						{
							if (codeBlock is not CurrentObjectLinkPathCodeBlock currentObjectLinkPathCodeBlock)
								return null;

							codeBlock = new CurrentObjectParameterPathCodeBlock(currentObjectLinkPathCodeBlock, in path);
						}
					}
					else if (!TryParseCommonBlock(texts, word, code, i, ref codeBlock, ref skipNext))
						return null;
				}

				// Every following word was handled here, so the caller may stop.
				canBreak = true;
				return codeBlock;
			}

			// A leading parameter keyword addresses the current object directly, and any words
			// after it must be ToString calls. canBreak stays false on this branch.
			if (word.StartsWith(Parameter.AsSpan()))
			{
				if (!TryGetIndexerPath(word, Parameter.Length, out var path))
					return null;

				codeBlock = new CurrentObjectParameterPathCodeBlock(in path);
				if (!TryParseCommonBlocks(texts, code, 1, ref codeBlock))
					return null;
			}

			return codeBlock;
		}

	}
}
