/*
 * Walks the path code blocks of a formula and adds each reference path to the entity load
 * settings, so the data those paths need is loaded. A null macro or code block adds nothing.
 */
using SelroLia.DOCs.Model.Entities.Path;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Entities.Macros.Analyzers
{
	public static class FormulaExtensions
	{
		public static void AddToLoadSettings(this FormulaMacro formulaMacro, EntityLoadSettings loadSettings)
		{
			CodeBlock codeBlock = formulaMacro?.CodeBlock;
			if (codeBlock is null)
			{
				return;
			}

			codeBlock.AddToLoadSettings(loadSettings);
		}

		internal static void AddToLoadSettings(this CodeBlock codeBlock, EntityLoadSettings loadSettings)
		{
			// Each path code block found in the tree is visited, and a block with no typed Path is
			// skipped.
			PathParser.Process<PathCodeBlock>(codeBlock, pathCodeBlock =>
			{
				ReferencePath referencePath = pathCodeBlock.Path;
				if (referencePath is null)
				{
					return;
				}

				referencePath.AddToLoadSettings(loadSettings);
			});
		}
	}
}
