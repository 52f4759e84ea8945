/*
 * Exposes a wrapped progress bar display mode as an untyped Value.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IProgressBarContentDisplayMode
	{
		object Value { get; }
	}
}
