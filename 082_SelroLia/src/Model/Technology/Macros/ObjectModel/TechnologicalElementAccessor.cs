/*
 * Exposes a technological-element parameters provider to macros through an abstract accessor with
 * a readable and writable name, and lets subclasses create parameters on the element.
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
	
	public abstract class TechnologicalElementAccessor : TechnologicalObjectAccessor<ITechnologicalElementParametersProvider>
	{
		protected TechnologicalElementAccessor(ObjectAccessor source)
			: base(source)
		{
		}

		protected TechnologicalElementAccessor(ITechnologicalElementParametersProvider @object, MacroContext context)
			: base(@object, context)
		{
		}

		/// <summary>
		/// Passes the provider the prototype's own provider, or null when no prototype is given,
		/// through the null-conditional access. The returned parameter provider is not wrapped in
		/// an accessor.
		/// </summary>
		protected SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalParameterParametersProvider CreateParameter(TechnologicalParameterAccessor prototype = null) => ParametersProvider.CreateParameter(prototype?.ParametersProvider);

		[Info(Language.RU)]
		public dynamic Наименование { get { return ParametersProvider.Name; } set { OnChanging(); ParametersProvider.Name = value; } }

   }
}
