/*
 * Applies the same path grammar as ModelCodeLanguage.ParseWord, but to words that follow an
 * already parsed object block instead of the current object. Link and parameter steps are matched
 * with the keywords of the given language. The resulting path blocks keep objectCodeBlock as their
 * base.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal static class ModelCodeLanguageExtensions
    {
		/// <summary>
		/// objectTextPosition is the index of the first word after the object word. If no words
		/// follow, the object word is either objectName alone, which returns objectCodeBlock, or
		/// carries an indexer such as Name["X"], which gives a parameter path on the object.
		/// </summary>
		public static CodeBlock ParseObjectWord(List<CodeFragment> texts, ReadOnlySpan<char> word, string code, out bool canBreak, string objectName, int objectTextPosition, CodeBlock objectCodeBlock, Language language)
        {
			canBreak = false;

			CodeBlock codeBlock = objectCodeBlock;
			ModelCodeLanguage modelCodeLanguage = ModelCodeLanguage.Get(language);

			if (texts.Count == objectTextPosition)
			{
				int length = objectName.Length;
				if (word.Length == length)
				{
					return codeBlock;
				}

				if (!CodeLanguage.TryGetIndexerPath(word, length, out var path))
					return null;

				return new ObjectParameterPathCodeBlock(objectCodeBlock, in path);
			}

			// Указание полного пути написаны без дополнительных пробелов (которые бывают, например, перед скобкой метода/свойства)
			int skipNext = 0;
			for (int i = objectTextPosition; i < texts.Count; i++)
			{
				// Если нужно пропустить слово
				if (skipNext > 0)
				{
					skipNext--;
					continue;
				}

				word = texts[i].GetWord(code);
				if (word.StartsWith(modelCodeLanguage.LinkedObject.AsSpan()))
				{
					int length = modelCodeLanguage.LinkedObject.Length;

					if (!CodeLanguage.TryGetIndexerPath(word, length, out var path))
						return null;

					// Reference equality tells the first step from later ones: until a step
					// replaces it, codeBlock is objectCodeBlock itself.
					if (codeBlock == objectCodeBlock)
						codeBlock = new ObjectLinkPathCodeBlock(objectCodeBlock, in path);
					else
					{
						if (codeBlock is not ObjectLinkPathCodeBlock objectLinkPathCodeBlock)
							return null;

						objectLinkPathCodeBlock.AddPath(in path);
					}
				}
				else if (word.StartsWith(modelCodeLanguage.Parameter.AsSpan()))
				{
					if (!CodeLanguage.TryGetIndexerPath(word, modelCodeLanguage.Parameter.Length, out var path))
						return null;

					if (codeBlock == objectCodeBlock)
						codeBlock = new ObjectParameterPathCodeBlock(objectCodeBlock, in path);
					else
					{
						if (codeBlock is not ObjectLinkPathCodeBlock objectLinkPathCodeBlock)
							return null;

						codeBlock = new ObjectParameterPathCodeBlock(objectCodeBlock, objectLinkPathCodeBlock, in path);
					}
				}
				else if (!CodeLanguage.TryParseCommonBlock(texts, word, code, i, ref codeBlock, ref skipNext))
					return null;
			}

			// As in ParseWord, true means every following word was consumed.
			canBreak = true;
			return codeBlock;
		}

	}
}
