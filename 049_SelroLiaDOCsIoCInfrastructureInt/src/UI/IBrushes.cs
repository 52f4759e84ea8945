/*
 * Exposes a single wrapped brush as an untyped Value object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IBrushes
	{
		object Value { get; }
	}
}
