/*
 * Carries the data a borrowing macro works with: all source objects with their links, the
 * destination object and a result list.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Borrowing
{
    public class BorrowMacroContext : MacroContext
    {
        /// <summary>
        /// The first source object and its link become the base context's object and link, so the
        /// list must hold at least one item.
        /// </summary>
        internal BorrowMacroContext(List<ReferenceObjectWithLink> sourceObjects, ReferenceObject destinationObject, List<ReferenceObject> result) 
            : base(sourceObjects[0].ReferenceObject, sourceObjects[0].Link)
        {
            this.SourceObjects = sourceObjects;
            this.DestinationObject = destinationObject;
            this.Result = result;
        }

        public List<ReferenceObjectWithLink> SourceObjects { get; }

        public ReferenceObject DestinationObject { get; }

        public List<ReferenceObject> Result { get; }
    }
}
