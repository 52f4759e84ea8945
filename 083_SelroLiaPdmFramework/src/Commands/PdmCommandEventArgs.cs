/*
 * Carries the focused object and selection a command acts on; both sequences default to empty
 * rather than null, so readers can enumerate them unless a setter assigns null.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.PdmFramework.Commands
{
    public sealed class PdmCommandEventArgs
    {
        public object FocusedObject { get; set; }
        public IEnumerable<object> SelectedObjects { get; set; } = Enumerable.Empty<object>();
        public Structure.IReferenceLink LinkToParent { get; set; }
        public IEnumerable<Structure.IReferenceLink> SelectedObjectsLinksToParents { get; set; } = Enumerable.Empty<Structure.IReferenceLink>();
    }
}
