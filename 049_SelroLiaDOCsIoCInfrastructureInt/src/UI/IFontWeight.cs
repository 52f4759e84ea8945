/*
 * Exposes a wrapped font weight as an untyped Value object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IFontWeight
	{
		object Value { get; }
	}
}
