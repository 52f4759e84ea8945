/*
 * Exposes wrapped text decorations as an untyped Value object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface ITextDecorations
	{
		object Value { get; }
	}
}
