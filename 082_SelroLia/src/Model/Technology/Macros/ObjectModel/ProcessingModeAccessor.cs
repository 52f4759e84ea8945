/*
 * Exposes a processing-mode parameters provider to macros through an abstract accessor whose
 * dynamic properties read the provider's name, value and unit, and write back only the value and
 * unit.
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
	
	public abstract class ProcessingModeAccessor : TechnologicalObjectAccessor<IProcessingModeParametersProvider>
	{
		protected ProcessingModeAccessor(ObjectAccessor source)
			: base(source)
		{
		}

		protected ProcessingModeAccessor(IProcessingModeParametersProvider @object, MacroContext context)
			: base(@object, context)
		{
		}

		[Info(Language.RU)]
		public dynamic Наименование => ParametersProvider.Name;

		/// <summary>
		/// The setter calls OnChanging before the assignment, so at that call the provider still
		/// holds the old value; the name property above has no setter.
		/// </summary>
		[Info(Language.RU)]
		public dynamic Значение { get { return ParametersProvider.Value; } set { OnChanging(); ParametersProvider.Value = value; } }

		[Info(Language.RU, "Единица измерения")]
		public dynamic ЕИ { get { return ParametersProvider.Unit; } set { OnChanging(); ParametersProvider.Unit = value; } }
   }
}
