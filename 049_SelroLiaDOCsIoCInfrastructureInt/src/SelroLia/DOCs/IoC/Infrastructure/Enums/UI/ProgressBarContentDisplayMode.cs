/*
 * What a progress bar shows: nothing, its value, or content. None is 0.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum ProgressBarContentDisplayMode
	{
		None,
		Value,
		Content
	}
}
