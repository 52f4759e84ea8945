/*
 * Class node of the configuration terms tree; its flags test by Guid whether the class inherits
 * the general term class or the filter-term class.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationTermType : ClassObject
    {
        internal ConfigurationTermType(ConfigurationTermsTypes owner)
            : base(owner)
        {
        }

        public new ConfigurationTermsTypes Classes { get { return (ConfigurationTermsTypes)base.Classes; } }
        public bool IsConfigurationTerms { get { return IsInherit(ConfigurationTermsTypes.Keys.ConfigurationTerms); } }
        public bool IsFilterTerm { get { return IsInherit(ConfigurationTermsTypes.Keys.FilterTerm); } }
    }
}
