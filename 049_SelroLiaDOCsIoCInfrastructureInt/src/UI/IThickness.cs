/*
 * Exposes a wrapped thickness as an untyped Value object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IThickness
	{
		object Value { get; }

	}
}
