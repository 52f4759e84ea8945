/*
 * Exposes a technological-equipment parameters provider to macros through an abstract accessor
 * whose dynamic properties carry the equipment's name, amount and catalogue accessory class. The
 * name and amount setters call OnChanging before writing to the provider, and the catalogue class
 * can only be read.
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
	
	public abstract class TechnologicalEquipmentAccessor : TechnologicalObjectAccessor<ITechnologicalEquipmentParametersProvider>
	{
		/// <summary>
		/// One constructor wraps an existing ObjectAccessor and the other takes the provider and
		/// macro context directly; both only forward to the base.
		/// </summary>
		protected TechnologicalEquipmentAccessor(ObjectAccessor source)
			: base(source)
		{
		}

		protected TechnologicalEquipmentAccessor(ITechnologicalEquipmentParametersProvider @object, MacroContext context)
			: base(@object, context)
		{
		}

		[Info(Language.RU)]
		public dynamic Наименование { get { return ParametersProvider.Name; } set { OnChanging(); ParametersProvider.Name = value; } }

		[Info(Language.RU)]
		public dynamic Количество { get { return ParametersProvider.Amount; } set { OnChanging(); ParametersProvider.Amount = value; } }

		[Info(Language.RU, "Тип оснащения каталога")]
		public dynamic ТипОснащенияКаталога => ParametersProvider.CatalogueAccessorieClass;
   }
}
