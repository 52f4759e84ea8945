/*
 * Declares a technology element type that adds no members and only hands its process reference to
 * the base constructor.
 */
using SelroLia.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class StructuredTechnologicalOperationGroup : TechnologyElement
    {
        public StructuredTechnologicalOperationGroup(TechnologicalProcessReference reference)
            : base(reference) { }
    }
}
