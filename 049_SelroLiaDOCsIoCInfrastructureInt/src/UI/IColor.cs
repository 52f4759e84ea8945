/*
 * The IArgb byte values, plus the wrapped color object as an untyped Value.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IColor : IArgb
	{
		object Value { get; }
	}
}
