/*
 * Lists the DSE parameter templates as text: it opens the templates reference from the
 * connection's reference catalog, reloads its objects and returns each object's string form.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
    public class DseTemplatesProvider : IDseTemplatesProvider
    {
        private readonly DOCs.Model.ServerConnection _connection;

        public DseTemplatesProvider(DOCs.Model.ServerConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Each call creates a fresh reference and reloads it. The returned sequence is lazy, so
        /// ToString runs only when it is enumerated.
        /// </summary>
        public IEnumerable<string> GetTemplates()
        {
			var reference = _connection.ReferenceCatalog.Find(SelroLia.Technology.TechnologyReferences.DSEParameterTemplates).CreateReference();
			reference.Objects.Reload();
			return reference.Objects.Select(o => o.ToString());
        }

    }
}
