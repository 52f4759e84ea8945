/*
 * Picks the current-signature accessor for the accessor culture: the English property under EN,
 * the Russian property under any other culture.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro.ObjectModel.Types.Extensions
{
	public static class ReportMacroProviderAccessorExtensions
	{
		public static SignatureAccessor GetCurrentSignature( this ReportMacroProvider macroProvider )
		{
			if( AccessorManager.Culture == Language.EN )
			{
				return macroProvider.CurrentSignature;
			}

			return macroProvider.ТекущаяПодпись;
		}
	}
}
