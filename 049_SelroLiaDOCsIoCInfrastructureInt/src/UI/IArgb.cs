/*
 * Exposes four read-only byte values, each ranging from 0 to 255.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IArgb
	{
		byte A { get; }
		byte R { get; }
		byte G { get; }
		byte B { get; }
	}
}
