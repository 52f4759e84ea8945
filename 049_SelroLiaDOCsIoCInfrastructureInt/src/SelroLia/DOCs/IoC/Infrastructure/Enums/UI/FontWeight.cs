/*
 * Numeric font weights from 100 to 950. Synonym pairs share a value, for example Normal and
 * Regular are both 400, so they compare equal.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum FontWeight
	{
		Thin = 100,
		ExtraLight = 200,
		UltraLight = 200,
		Light = 300,
		SemiLight = 350,
		Normal = 400,
		Regular = 400,
		Medium = 500,
		DemiBold = 600,
		SemiBold = 600,
		Bold = 700,
		ExtraBold = 800,
		UltraBold = 800,
		Black = 900,
		Heavy = 900,
		ExtraBlack = 950,
		UltraBlack = 950
	}
}
