/*
 * Extends the provider with editor extensions and a reference object as context.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros
{
	public interface ICodeEditWithExtensionProvider : ICodeEditProvider
	{
		ICodeEditExtension Extension { get; }

		ReferenceObject ContextObject { get; }
	}
}
