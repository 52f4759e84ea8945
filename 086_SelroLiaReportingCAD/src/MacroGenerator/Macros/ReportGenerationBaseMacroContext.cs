/*
 * Holds the data for one report macro run. This is the selected objects with their hierarchy
 * links, the template text objects and the target document. Its first object and link become the
 * base MacroContext's own object. The provider builds its accessors from this context, and during
 * the run it fills the mutable settings here: variables, embedded sketches, database, dialog and
 * page variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.References.UserDialogs;
using SelroLia.Reporting.CAD.MacroGenerator.ObjectModel;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.Macros
{
    /// <summary>
    /// Macro context used for reporting.
    /// </summary>
    public class ReportGenerationBaseMacroContext : MacroContext
    {
        private readonly DocumentObject _documentObject;
        private List<TextObject> _texts;
        private List<ReferenceObjectWithLink> _reportObjects;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGenerationBaseMacroContext"/> class.
        /// </summary>
        /// <param name="objects">Selected objects.</param>
        protected internal ReportGenerationBaseMacroContext(IEnumerable<ReferenceObjectWithLink> objects,
            IEnumerable<TextObject> texts,
            DocumentObject documentObject)
            : base(objects.First().ReferenceObject, objects.First().Link)
        {
            // The base call uses objects.First(), which throws on an empty sequence, so at least
            // one selected object is required. The objects and texts are copied into new lists, so
            // later changes to the caller's sequences do not reach the context.
            _documentObject = documentObject;
            _reportObjects = new List<ReferenceObjectWithLink>(objects);
            _texts = new List<TextObject>(texts);
            Variables = new SortedList<string, string>();
            EmbeddedSketches = new List<string>();
            // Both the English and the Russian document wrappers are built over the same
            // DocumentObject.
            Document = new DocumentAccessor(_documentObject);
            Документ = new Документ(_documentObject);
        }
        #endregion
        #region Properties
        /// <summary>
        /// The current document accessor.
        /// </summary>
        public DocumentAccessor Document { get; }

        public Документ Документ { get; }
        #endregion

        /// <summary>
        /// Each call creates a new accessor of type T and initializes it with this context's text
        /// list. The provider caches the result per language.
        /// </summary>
        internal ReportTemplateAccessor CreateReportTemplateAccessor<T>() where T : ReportTemplateAccessor, new()
        {
            var result = new T();
            result.Initialize(_texts);

            return result;
        }

        /// <summary>
        /// Each call returns a new accessor bound to this context; the provider keeps one.
        /// </summary>
        internal VariablesAccessor CreateVariableAccessor()
        {
            return new VariablesAccessor(this);
        }
        
        public override ReferenceObject[] GetSelectedObjects()
        {
            return _reportObjects.Select(r => r.ReferenceObject).ToArray();
        }

        /// <summary>
        /// This is deferred. Each element is built with its object, this context and its link only
        /// when enumerated, which the provider forces with ToArray.
        /// </summary>
        internal IEnumerable<T> GetSelectedObjects<T>(Func<ReferenceObject, MacroContext, ComplexHierarchyLink, T> objectCreator)
        {
            return _reportObjects.Select(o => objectCreator(o.ReferenceObject, this, o.Link));
        }

        /// <summary>
        /// Links come in the same order as GetSelectedObjects, so index i of both arrays refers to
        /// the same selection.
        /// </summary>
        public override ComplexHierarchyLink[] GetSelectedHierarchyLinks()
        {
            return _reportObjects.Select(r => r.Link).ToArray();
        }

        internal SortedList<string, string> Variables { get; private set; }
        internal string TotalPageVariable { get; set; }
        internal string CurrentPageVariable { get; set; }
        internal DataBaseAccessor Database { get; set; }
        /// <summary>
        /// Filled by the provider's embedded-sketch calls, which skip null, empty and duplicate
        /// paths.
        /// </summary>
        internal List<string> EmbeddedSketches { get; private set; }
        internal UserDialogObject UserDialog { get; set; }
    }
}
