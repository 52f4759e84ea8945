/*
 * Contract for editing step properties that combines four parameter and sketch provider
 * interfaces. It adds checks on the template, a custom text template, a link to the step template,
 * and events for parameter changes, additions and deletions.
 */
using System.Collections.ObjectModel;

using SelroLia.DOCs.Model.References.Links;

using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Types
{
    public interface ISupportStepPropertiesControl : ITechnologicalStepParametersProvider, ITechnologicalObjectParametersProvider,
        ITechnologicalObjectSketchProvider, IParametersOwnerParametersProvider
    {
        /// <summary>
        /// Содержит список тех параметров, которые не определены в классе и могут быть не вставлены в параметры шага
        /// </summary>
        ReadOnlyCollection<string> UnknownParametersInTemplate { get; }

        /// <summary>
        /// Related to ContainsDuplicateParametersInTemplate, which flags duplicate parameters in
        /// the template.
        /// </summary>
        void RenameDuplicateParametersInTemplate();
        bool ContainsDuplicateParametersInTemplate { get; }

        string CustomTextTemplate { get; set; }

        OneToOneLink LinkToStepTemplate { get; }

        bool Changing { get; }

        void RefreshText();

        event System.EventHandler<SelroLia.DOCs.Model.References.ObjectChangedEventArgs> ParameterChanged;

        event System.EventHandler<SelroLia.Technology.References.ObjectAddedEventArgs> ParameterAdded;
		
		/// <summary>
		/// Unlike the other two events, deletion passes plain EventArgs with no object data.
		/// </summary>
		event System.EventHandler ParameterDeleted;
    }
}
