/*
 * Abstract base for design context events that has no members and can be constructed only by
 * subclasses.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events
{
    internal abstract class DesignContextEvent
    {
        protected DesignContextEvent()
        {
        }
    }
}
