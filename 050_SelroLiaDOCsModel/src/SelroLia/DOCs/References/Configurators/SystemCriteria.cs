/*
 * Base for built-in criteria: when a newly added object starts changes, its Name is set to its
 * class name before the base handling runs.
 */
namespace SelroLia.DOCs.References.Configurators
{
    public class SystemCriteria : ConfigurationCriteria
    {
        protected override void OnBeginChanges(bool isAdded)
        {
            if (isAdded)
            {
                Name.Value = Class.Name;
            }
            base.OnBeginChanges(isAdded);
        }

        internal SystemCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }
    }
}
