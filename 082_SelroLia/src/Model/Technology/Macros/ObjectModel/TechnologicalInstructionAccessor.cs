/*
 * Exposes a technological-instruction parameters provider to macros through an abstract accessor
 * whose dynamic text and code properties read from the provider and write back to it.
 */
using SelroLia.Reporting.Model.Document;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Reporting;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.Descriptor;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	#region Обратные ссылки

	#endregion
	
	public abstract class TechnologicalInstructionAccessor : TechnologicalObjectAccessor<ITechnologicalInstructionParametersProvider>
	{
		protected TechnologicalInstructionAccessor(ObjectAccessor source)
			: base(source)
		{
		}

		protected TechnologicalInstructionAccessor(ITechnologicalInstructionParametersProvider @object, MacroContext context)
			: base(@object, context)
		{
		}

		/// <summary>
		/// Like the code property below, the setter calls OnChanging while the provider still holds
		/// the old text, then assigns the new one.
		/// </summary>
		[Info(Language.RU)]
		public dynamic Текст { get { return ParametersProvider.Text; } set { OnChanging(); ParametersProvider.Text = value; } }

		[Info(Language.RU)]
		public dynamic Шифр { get { return ParametersProvider.Code; } set { OnChanging(); ParametersProvider.Code = value; } }
   }
}
