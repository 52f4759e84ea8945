/*
 * Three font styles, with Normal as the default value 0.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum FontStyles
	{
		Normal,
		Oblique,
		Italic
	}
}
