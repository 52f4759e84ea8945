/*
 * Exposes a wrapped font style as an untyped Value object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IFontStyle
	{
		object Value { get; }
	}
}
