/*
 * Base class for compiled report macros, which the ReportMacro template derives from. It exposes
 * the current signature and the kit parameters under English and Russian names, each created on
 * first read. The two signature properties share one field, so reading the other language replaces
 * the cached accessor. The kit parameter accessor is created once and returned by both names.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	[TypeInfo( NoIndexBaseClasses = true )]
	public class ReportMacroProvider : MacroProvider
	{
		private SignatureAccessor _currentSignature;
		private ReportMacroParameterAccessor _kitParameter;

		public ReportMacroProvider( ReportMacroContext context )
			: base( context )
		{
		}

		public new ReportMacroContext Context
		{
			get { return (ReportMacroContext) base.Context; }
		}

		[Info( Language.EN, "Current Signature" )]
		public SignatureObj CurrentSignature
		{
			get
			{
				// Rebuilt when the cached accessor is the Russian type, such as after a read of
				// ТекущаяПодпись.
				if ( _currentSignature == null || !(_currentSignature is SignatureObj) )
				{
					_currentSignature = this.Context.CreateSignature<SignatureObj>( SignatureObj.CreateInstance );
				}

				return (SignatureObj) _currentSignature;
			}
		}

		[Info( Language.EN, "Kit Parameter" )]
		public ReportMacroParameterAccessor KitParameter
		{
			get
			{
				if ( _kitParameter == null )
				{
					// Built from the context's kit parameter list; the constructor registers it
					// with the context.
					_kitParameter = new ReportMacroParameterAccessor( this.Context.GetKitParameters(), this.Context );
				}
				return _kitParameter;
			}
		}


		[Info( Language.RU, "Текущая подпись", Key = "CurrentSignature" )]
		public Подпись ТекущаяПодпись
		{
			get
			{
				// Rebuilt when the cached accessor is the English type.
				if ( _currentSignature == null || !(_currentSignature is Подпись) )
				{
					_currentSignature = this.Context.CreateSignature<Подпись>( Подпись.CreateInstance );
				}

				return (Подпись) _currentSignature;
			}
		}

		[Info( Language.RU, "Параметр комплекта", Key = "KitParameter" )]
		public ReportMacroParameterAccessor ПараметрКомплекта
		{
			// Returns the same instance as KitParameter.
			get { return KitParameter; }
		}
	}
}
